/*
 * Looks up UI texts by key through one ResourceManager kept in a lazily made instance. The culture
 * is read from LocalResources.Culture on every lookup, so a ChangeCulture call affects the next
 * text read without a new instance.
 */
using System.Resources;

namespace RentaZo.Helpers
{
    /// <summary>
    /// Texts of Resources/Strings.resx; a culture without a table of its own reads the English one.
    /// </summary>
    public class LocalStringResource
    {
        private static LocalStringResource sInstance = null;
        private ResourceManager mResourceManager = new ResourceManager("RentaZo.Resources.Strings", typeof(LocalStringResource).Assembly);

        public static LocalStringResource GetInstance()
        {
            if (sInstance == null)
            {
                sInstance = new LocalStringResource();
            }
            return sInstance;
        }

        public string this[string key]
        {
            get
            {
                // GetString returns null when the key is missing from both the culture's table and
                // the neutral one.
                return mResourceManager.GetString(key, LocalResources.Culture);
            }
        }

        public string CurrentCulture
        {
            get
            {
                return LocalResources.Culture.Name;
            }
        }
    }
}
