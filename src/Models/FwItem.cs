/*
 * Describes one firmware download: sizes, checksum, mirror URLs, placement paths and tutorial
 * images, filled by JSON deserialization. isValid checks the fields that download and placement
 * need, and ToString prints most of them for logs.
 */
using System.Collections.Generic;
using System.Linq;

namespace RentaZo.Models
{
    public class FwItem
    {
        public long Required_disk_size { get; set; }

        public string Md5 { get; set; }

        /// <summary>
        /// The byte count the downloader expects; it sets the range end, the progress denominator
        /// and the limit for resuming a partial file.
        /// </summary>
        public long Actual_content_size { get; set; }

        public List<string> Urls { get; set; }

        public bool Copy { get; set; }

        public string Source_path { get; set; }

        public string Target_path { get; set; }

        public string Format_type { get; set; }

        public Dictionary<string, List<string>> Tutorial_images { get; set; }

        /// <summary>
        /// FwItem は全てのフィールドに値が入っているか
        /// </summary>
        /// <returns></returns>
        public bool isValid()
        {
            bool result = true;
            if (Required_disk_size <= 0) { result = false; }
            if (string.IsNullOrEmpty(Md5)) { result = false; }
            if (Actual_content_size <= 0) { result = false; }
            if (Urls == null || Urls.Count == 0) { result = false; }
            // Source_path is required only when Copy is false, while Target_path is always
            // required. Format_type and Tutorial_images are never checked, so an item without them
            // still passes.
            if (!Copy && string.IsNullOrEmpty(Source_path)) { result = false; }
            if (string.IsNullOrEmpty(Target_path)) { result = false; }

            return result;
        }

        /// <summary>
        /// FwItem は全てのフィールドに値が入っているか
        /// </summary>
        /// <param name="fwItem"></param>
        /// <returns></returns>
        public static bool isValid(FwItem fwItem)
        {
            // Null-safe form that returns false for a null item instead of throwing.
            return (fwItem != null && fwItem.isValid());
        }

        public override string ToString()
        {
            string result = "FwItem{";
            result = result + "required_disk_size: " + Required_disk_size;
            result = result + ", md5: " + Md5;
            result = result + ", actual_content_size: " + Actual_content_size;
            result = result + ", urls: [" + string.Join(", ", Urls.ToArray()) + "]";
            result = result + ", copy: " + Copy;
            result = result + ", source_path: " + Source_path;
            result = result + ", target_path: " + Target_path;
            result = result + "}";

            return result;
        }
    }
}
