/*
 * Writes tagged lines to System.Diagnostics.Trace, filtered by a static level and an enable flag
 * that Init sets. Error and warning lines depend only on the level, which defaults to WARN, so
 * they print even before Init. Debug, info and verbose lines also need the flag, which starts
 * false.
 */
using System;

namespace RentaZo.Helpers
{
    /// <summary>
    /// Logger
    /// </summary>
    class Log
    {
        private static bool LogEnable = false;
        private static logLevel LogLevel = logLevel.WARN;

        enum logLevel
        {
            ERROR = 0,
            WARN = 1,
            INFO = 2,
            DEBUG = 3,
            VERBOSE = 4
        }

        public static void WriteLine(string Text)
        {
            WriteLine("N", "Empty", Text);
        }

        public static void Init(bool enable, int level)
        {
            LogEnable = enable;
            // The int is cast unchecked, so values outside 0 to 4 are kept. Init(true, 2) enables
            // info, warning and error lines but not debug or verbose.
            LogLevel = (logLevel)level;

            d("InitLog", "enable : " + LogEnable + ", level : " + LogLevel);
        }

        private static void WriteLine(string Type, string Tag, string Text)
        {
            // Each line reads "Type/Tag: Text" and is flushed at once.
            System.Diagnostics.Trace.WriteLine(string.Empty + Type + "/" + Tag + ": " + Text);
            System.Diagnostics.Trace.Flush();
        }

        public static void d(string Tag, string Text)
        {
            if (LogEnable && logLevel.DEBUG <= LogLevel)
            {
                WriteLine("D", Tag, Text);
            }
        }

        public static void e(string Tag, string Text)
        {
            if (logLevel.ERROR <= LogLevel)
            {
                WriteLine("E", Tag, Text);
            }
        }

        public static void v(string Tag, string Text)
        {
            if (LogEnable && logLevel.VERBOSE <= LogLevel)
            {
                WriteLine("V", Tag, Text);
            }
        }

        public static void w(string Tag, string Text)
        {
            if (logLevel.WARN <= LogLevel)
            {
                WriteLine("W", Tag, Text);
            }
        }

        public static void i(string Tag, string Text)
        {
            if (LogEnable && logLevel.INFO <= LogLevel)
            {
                WriteLine("I", Tag, Text);
            }
        }
    }
}
