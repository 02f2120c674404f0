/*
 * Static helpers for file sizes, URL file names, drive lookups by letter and drive-mask decoding.
 * The file, URL and drive helpers log any exception and return an empty string, zero or null
 * instead of throwing.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Runtime.Remoting;
using System.Windows.Controls;
using Ionic.Zip;

namespace RentaZo.Helpers
{
    public class Util
    {
        /// <summary>
        /// Frame 0 is this method, so frame 1 is its caller, and the caller's name is returned.
        /// </summary>
        public static string GetCurrentMethod()
        {
            StackTrace st = new StackTrace();
            StackFrame sf = st.GetFrame(1);

            return sf.GetMethod().Name;
        }

        /// <summary>
        /// Returns 0 both for a missing file and when reading fails, so an empty file looks the
        /// same as a missing one.
        /// </summary>
        public static long GetFileSize(string path)
        {
            long size = 0;
            try
            {
                if ( File.Exists(path) )
                {
                    FileInfo f = new FileInfo(path);
                    size = f.Length;
                }
            }catch (Exception e)
            {
                Log.e("file size", e.StackTrace);
            }
            return size;
        }

        public static String getFilenameFromUrl(String url)
        {
            string filename = "";

            if ( String.IsNullOrEmpty(url) || String.IsNullOrWhiteSpace(url) ) return filename;

            try
            {
                Uri uri = new Uri(url);
                string[] segments = uri.Segments;
                if (segments != null && segments.Length > 1 )
                    filename = segments[segments.Length - 1];
                
            }
            catch(Exception e)
            {
                Log.e("FileName", e.StackTrace);
                return filename;
            }
            return filename;
        }

        /// <summary>
        /// Returns the text before the first colon, so "E:\" gives "E"; null gives "", and a string
        /// with no colon comes back whole.
        /// </summary>
        public static String getVolumeLabel(String path)
        {
            String[] split = path?.Split(':');
            if ( split == null ) return "";
            return split[0];
        }

        /// <summary>
        /// Matches drives by letter, ignoring case, so "e:\x" finds drive E; returns null when
        /// nothing matches.
        /// </summary>
        public static DriveInfo GetDriveInfo(String path)
        {
            String label = getVolumeLabel(path);
            try
            {
                foreach ( DriveInfo drive in DriveInfo.GetDrives() )
                {
                    if ( String.Equals(getVolumeLabel(drive.Name), label, StringComparison.OrdinalIgnoreCase) )
                    {
                        return drive;
                    }
                }
            }catch(Exception e)
            {
                Log.e("DriveInfo", e.StackTrace);
            }
            return null;
        }

        /// <summary>
        /// Both size helpers return 0 when no drive matches.
        /// </summary>
        public static long GetAvailableSpace(String path)
        {
            DriveInfo drive = GetDriveInfo(path);
            if (drive != null) return drive.AvailableFreeSpace;
            return 0;
        }

        public static long GetTotalSize(String path)
        {
            DriveInfo drive = GetDriveInfo(path);
            if ( drive != null ) return drive.TotalSize;
            return 0;
        }

        /// <summary>
        /// Finds the highest set bit by halving: for mask 16, rest starts at 8 and halves to 4, 2,
        /// 1, 0, so cnt is 4 and the result is "E". Masks 0 and 1 both give "A", a mask with
        /// several bits gives the highest letter, and bit 26 or above gives "?".
        /// </summary>
        public static String DriveMaskToLetter(int mask)
        {
            char letter;
            string drives = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
            int cnt = 0;
            int rest = mask / 2;
            while ( rest != 0 )
            {
                rest = rest / 2;
                cnt++;
            }
            if ( cnt < drives.Length )
                letter = drives[cnt];
            else
                letter = '?';
            return letter.ToString();
        }
    }
}
