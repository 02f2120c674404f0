/*
 * Pairs a required normal firmware item with an optional recovery item, as deserialized from the
 * device firmware JSON, and validates and prints them.
 */
namespace RentaZo.Models
{
    public class DeviceFwItem
    {
        public FwItem Normal { get; set; }

        public FwItem Recovery { get; set; }

        /// <summary>
        /// DeviceFwItem は全てのフィールドに値が入っているか
        /// </summary>
        /// <returns></returns>
        public bool isValid()
        {
            bool result = true;
            if (!FwItem.isValid(Normal)) { result = false; }
            // A null Normal fails validation while a null Recovery passes; a Recovery that is
            // present must pass its own check.
            if (Recovery != null && !Recovery.isValid()) { result = false; }

            return result;
        }

        /// <summary>
        /// DeviceFwItem は全てのフィールドに値が入っているか
        /// </summary>
        /// <param name="deviceFwItem"></param>
        /// <returns></returns>
        public static bool isValid(DeviceFwItem deviceFwItem)
        {
            // Null-safe form that returns false for a null item.
            return (deviceFwItem != null && deviceFwItem.isValid());
        }

        public override string ToString()
        {
            string result = "DeviceFwItem{";
            // Null parts are left out of the text.
            if (Normal != null)
            {
                result = result + "\n  Normal: " + Normal.ToString();
            }
            if (Recovery != null)
            {
                result = result + "\n  Recovery: " + Recovery.ToString();
            }
            result = result + "\n}";

            return result;
        }
    }
}
