/*
 * Carries one firmware version string and its release date from a version list; isValid requires
 * both to be non-empty.
 */
using System;

namespace RentaZo.Models
{
    public class Versions
    {
        public string Version { get; set; }

        public string Release_date { get; set; }

        /// <summary>
        /// Versions は全てのフィールドに値が入っているか
        /// </summary>
        /// <returns></returns>
        public bool isValid()
        {
            bool result = true;
            if (string.IsNullOrEmpty(Version)) { result = false; }
            if (string.IsNullOrEmpty(Release_date)) { result = false; }
            return result;
        }
    }
}
