/*
 * Holds the current language, device, firmware, versions, volume and update flag in one object.
 * clear, which the constructor also runs, resets every reference property to an empty object,
 * empty string or empty list, never null.
 */
using System.Collections.Generic;

namespace RentaZo.Models
{
    public class Storage
    {
        public Language language { get; set; }
        public DeviceInfo deviceInfo { get; set; }
        public FwItem fwItem { get; set;}
        public List<Versions> versionList { get; set; }
        public bool update { get; set; }
        public string volume { get; set; }

        public Storage()
        {
            clear();
        }

        public void clear()
        {
            language = new Language();
            deviceInfo = new DeviceInfo();
            fwItem = new FwItem();
            volume = "";
            versionList = new List<Versions>();
            update = false;
        }
    }
}
