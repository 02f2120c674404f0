/*
 * Holds a set of URLs keyed by string plus a version number. It checks that the set has a
 * "default" entry and a positive version, and it looks up a URL by key, falling back to that
 * default entry.
 */
using System.Collections.Generic;

namespace RentaZo.Models {
    public class AppItem {

        public static string DEFAULT_KEY = "default";
        public Dictionary<string, string> Url { get; set; }

        public int Version { get; set; }

        public bool isValid() {
            return (Url != null) && Url.ContainsKey(DEFAULT_KEY) && (Version > 0);
        }

        public static bool isValid(AppItem appItem) {
            return (appItem != null) && appItem.isValid();
        }

        public override string ToString() {
            return "AppItem{" +
                    "url: " + (Url == null ? "null" : DictionaryToString(Url)) +
                    ", version: " + Version +
                    "}";
        }

        public string DictionaryToString(Dictionary<string, string> dictionary) {
            string dictionaryString = "{";
            foreach (KeyValuePair<string, string> keyValues in dictionary) {
                dictionaryString += keyValues.Key + " : " + keyValues.Value + ", ";
            }
            // When at least one pair was appended, the trailing ", " is cut off; an empty map
            // yields "{}".
            return (dictionary.Count > 0 ? dictionaryString.Substring(0, dictionaryString.Length - 2) : dictionaryString) + "}";
        }

        public string getUrl(string key) {
            // A missing key falls back to the default entry; if that is also absent, null is
            // returned. Url must be non-null here.
            if (!Url.TryGetValue(key, out string url)) {
                Url.TryGetValue(DEFAULT_KEY, out url);
            }
            return url;
        }
    }
}
