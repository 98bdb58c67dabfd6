using System;

namespace RemoteBatteryWatcherWM
{
    static class log
    {
        const String LOG_FILE_NAME = "log.txt";
        public static void Debug(string logstr) { logwriter(logstr, "debug"); }
        public static void Info(string logstr) { logwriter(logstr, "info"); }
        public static void Error(string logstr) { logwriter(logstr, "error"); }

        /// <summary>
        /// The body is empty, so every Debug, Info and Error call currently produces no output.
        /// </summary>
        static void logwriter( string logstr, string kind)
        {
        }
    }
}
