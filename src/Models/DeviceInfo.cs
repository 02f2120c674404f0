using System.Collections.Generic;

namespace RentaZo.Models {
    public class DeviceInfo {
        public string Name { get; set; }

        public string Model { get; set; }

        public string Image { get; set; }

        public Dictionary<string, string> Release_notes { get; set; }
        /// <summary>
        /// All three strings must be non-empty and every release note must be non-empty.
        /// A null Release_notes fails; an empty map passes.
        /// </summary>
        public bool isValid() {
            bool isValid = !string.IsNullOrEmpty(Name) && !string.IsNullOrEmpty(Model) && !string.IsNullOrEmpty(Image);
            if (Release_notes == null) {
                return false;
            }
            foreach (string note in Release_notes.Values) {
                if (string.IsNullOrEmpty(note)) {
                    isValid = false;
                }
            }
            return isValid;
        }

    }
}
