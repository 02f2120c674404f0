/*
 * Supplies app, device, firmware, version and logging settings, looking each one up first in a
 * local JSON file and otherwise fetching it over HTTP. The lazily created singleton reads
 * media_creator.json once. Every static getter asks it for a nested section and turns that section
 * back into a JSON string; when the section is missing or empty, it downloads the matching file
 * under BuildConfig.DATABASE_BASE_URL. The string is then deserialized into a model type, and any
 * parse or network failure is logged and turned into a default result instead of an exception.
 */
using RentaZo.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace RentaZo.Helpers
{
    public class Config
    {
        private static Config sInstance = null;
        private JObject mJObject = null;

        /// <summary>
        /// The instance is created on first access, so the local file is read only once per process
        /// and later edits to it are not seen.
        /// </summary>
        public static Config getInstance
        {
            get
            {
                if (sInstance == null)
                {
                    sInstance = new Config();
                }
                return sInstance;
            }
        }

        /// <summary>
        /// A local config.debug section takes precedence over debug.json. The JSON must carry a
        /// boolean trace and an integer level; if either is absent or the text is not JSON, the
        /// exception is swallowed and Log keeps its defaults.
        /// </summary>
        public static async void InitLog()
        {
            string jsonString = getInstance.mJObject?["config"]?["debug"]?.ToString();

            if (string.IsNullOrEmpty(jsonString))
            {
                jsonString = await GetJsonFromUrl(BuildConfig.DATABASE_BASE_URL + "config/debug.json");
            }

            try
            {
                JObject o = JsonConvert.DeserializeObject<JObject>(jsonString);
                bool trace = (bool)o?["trace"];
                int level = (int)o?["level"];

                Log.Init(trace, level);
            }
            catch (Exception)
            {
            }
        }

        public Config()
        {
            // The path is relative, so the file is looked for in the current working directory.
            // When it is absent or unreadable, mJObject stays null and every lookup falls through
            // to the network.
            string path = "media_creator.json";
            try
            {
                if (File.Exists(path))
                {
                    string jsonString = File.ReadAllText(path);
                    mJObject = JsonConvert.DeserializeObject<JObject>(jsonString);
                }
            }
            catch (Exception e)
            {
                Log.e("local load", e.StackTrace);
            }
        }

        public JObject getObject(string key)
        {
            // Returns null when the file or the key is missing, but throws an invalid cast if the
            // key holds a non-object value such as an array.
            return (JObject)mJObject?[key];
        }

        public static async Task<AppItem> GetAppItem()
        {
            AppItem appItem = null;
            string jsonString = getInstance.mJObject?["app"]?.ToString();

            if (string.IsNullOrEmpty(jsonString))
            {
                jsonString = await GetJsonFromUrl(BuildConfig.DATABASE_BASE_URL + "app.json");
            }

            try
            {
                appItem = JsonConvert.DeserializeObject<AppItem>(jsonString);
                Log.i("GetAppItem", appItem?.ToString());
            }
            catch (Exception e)
            {
                Log.e("GetAppItem", e.StackTrace);
            }

            return appItem;
        }

        public static async Task<DeviceFwItem> GetDeviceFwItem(string deviceName, string version)
        {
            DeviceFwItem deviceFwItem = null;

            // Dots become underscores: "1.2.3" is looked up as key "1_2_3" and fetched as
            // device/<name>/1_2_3.json.
            string v = version.Replace(".", "_");
            string jsonString = getInstance.mJObject?["device"]?[deviceName]?[v]?.ToString();

            if (string.IsNullOrEmpty(jsonString))
            {
                jsonString = await GetJsonFromUrl(BuildConfig.DATABASE_BASE_URL + "device/" + deviceName + "/" + v + ".json");
            }

            try
            {
                deviceFwItem = JsonConvert.DeserializeObject<DeviceFwItem>(jsonString);
                Log.i("GetDeviceFwItem", deviceFwItem?.ToString());
            }
            catch (Exception e)
            {
                Log.e("GetDeviceFwItem", e.StackTrace);
            }

            return deviceFwItem;
        }

        public static async Task<List<string>> GetDeviceList()
        {
            List<string> result = new List<string>();
            string jsonString = getInstance.mJObject?["models"]?.ToString();

            if (string.IsNullOrEmpty(jsonString))
            {
                jsonString = await GetJsonFromUrl(BuildConfig.DATABASE_BASE_URL + "models.json");
            }

            try
            {
                result = JsonConvert.DeserializeObject<List<string>>(jsonString);
                Log.i("GetDeviceList", result.ToString());
            }
            catch (Exception e)
            {
                Log.e("GetDeviceList", e.StackTrace);
            }

            return result;
        }

        public static async Task<DeviceInfo> GetDeviceInfoItem(string deviceName)
        {
            DeviceInfo deviceInfo = null;
            string jsonString = getInstance.mJObject?["device"]?[deviceName]?["info"]?.ToString();

            if (string.IsNullOrEmpty(jsonString))
            {
                jsonString = await GetJsonFromUrl(BuildConfig.DATABASE_BASE_URL + "device/" + deviceName + "/info.json");
            }

            try
            {
                deviceInfo = JsonConvert.DeserializeObject<DeviceInfo>(jsonString);
                Log.i("GetDeviceInfoItem", deviceInfo?.ToString());
            }
            catch (Exception e)
            {
                Log.e("GetDeviceInfoItem", e.StackTrace);
            }

            // The model name comes from the caller, not from the JSON, and is set only when
            // parsing produced an object.
            if (deviceInfo != null)
            {
                deviceInfo.Model = deviceName;
            }

            return deviceInfo;
        }

        public static async Task<List<Versions>> GetVersionList(string deviceName)
        {
            // A fetch or parse that throws before the assignment leaves this empty list as the
            // result.
            List<Versions> VersionList = new List<Versions>();
            string jsonString = getInstance.mJObject?["device"]?[deviceName]?["versions"]?.ToString();

            if (string.IsNullOrEmpty(jsonString))
            {
                jsonString = await GetJsonFromUrl(BuildConfig.DATABASE_BASE_URL + "device/" + deviceName + "/versions.json");
            }

            try
            {
                VersionList = JsonConvert.DeserializeObject<List<Versions>>(jsonString);
                Log.i("GetVersionList", VersionList.ToString());
            }
            catch (Exception e)
            {
                Log.e("GetVersionList", e.StackTrace);
            }

            return VersionList;
        }

        /// <summary>
        /// Returns the body text whatever the HTTP status, so an error page reaches the caller's
        /// deserializer and fails there. A network exception is logged and yields null, which also
        /// makes the caller's parse throw and be logged.
        /// </summary>
        private static async Task<string> GetJsonFromUrl(string url)
        {
            string result = null;
            try
            {
                using (var client = new HttpClient())
                {
                    HttpResponseMessage response = await client.GetAsync(url);
                    result = await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception e)
            {
                Log.e("GetJsonFromUrl", e.StackTrace);
            }
            return result;
        }
    }
}
