/*
 * Holds build-wide constants and derives the config server base URL and a printable version string
 * from them. DATABASE_BASE_URL joins DATABASE_NAME, a staging or production suffix chosen by
 * DEBUG, and DATABASE_VERSION. The version helpers split an integer code into major, minor and
 * patch by decimal place.
 */
namespace RentaZo.Helpers
{
    public class BuildConfig
    {
        public static string DATABASE_NAME = "fwcatalog";
        public static string DATABASE_VERSION = "2";
        public static string DATABASE_BASE_URL
        {
            get
            {
                // DEBUG always returns false, so the production host is the one built here.
                if (DEBUG)
                {
                    return "https://" + DATABASE_NAME + "-staging" + ".config.example/media_creator/v" + DATABASE_VERSION + "/";
                }
                else
                {
                    return "https://" + DATABASE_NAME + "-production" + ".config.example/media_creator/v" + DATABASE_VERSION + "/";
                }
            }
        }

        public static bool DEBUG
        {
            get
            {
                return false;
            }
        }

        // AssemblyInfo.cs と同じものにすること
        public static int VERSION_CODE = 10007;

        public static int getVersionCode()
        {
            return VERSION_CODE;
        }

        public static string getVersionStringWithPrefix(string prefix = "ver.", int versionCode = -1)
        {
            if (versionCode < 0)
            {
                versionCode = getVersionCode();
            }
            // Minor and patch take two decimal digits each: 10007 gives major 1, minor 0 and patch
            // 7, so the default result is "ver.1.0.7".
            int major = versionCode / 10000;
            versionCode = versionCode - (major * 10000);
            int minor = versionCode / 100;
            versionCode = versionCode - (minor * 100);
            int patch = versionCode;

            return prefix + major + "." + minor + "." + patch;
        }

        public static string getVersionString(int versionCode = -1)
        {
            return getVersionStringWithPrefix("ver.", versionCode);
        }
    }
}
