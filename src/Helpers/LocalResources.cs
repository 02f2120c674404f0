using System.Globalization;

namespace RentaZo.Helpers
{
    public class LocalResources
    {
        /// <summary>
        /// The culture LocalStringResource reads; the system's until a language is chosen.
        /// </summary>
        internal static CultureInfo Culture = CultureInfo.CurrentUICulture;

        public static void ChangeCulture(string name)
        {
            Culture = new CultureInfo(name);
        }
    }
}
