/*
 * Appends timestamped lines to a text log in the executable's directory; Debug, Info and Error
 * differ only in the kind label they pass to logwriter.
 */
using System;
using System.IO;

namespace RemoteBatteryWatcherWM
{
    static class log
    {
        const String LOG_FILE_NAME = "log.txt";
        static readonly object lockObject = new object();
        public static void Debug(string logstr) { logwriter(logstr, "debug"); }
        public static void Info(string logstr) { logwriter(logstr, "info"); }
        public static void Error(string logstr) { logwriter(logstr, "error"); }

        /// <summary>
        /// 実行ファイルのディレクトリのログファイルに1行(時刻、種別、内容)追記する
        /// UIスレッドとワーカースレッドの両方から呼ばれるので排他する
        /// </summary>
        static void logwriter( string logstr, string kind)
        {
            lock (lockObject)
            {
                // The true argument opens the file in append mode and creates it when missing. The
                // file is opened and closed on every call, so each line is written out before the
                // lock is released.
                StreamWriter writer = new StreamWriter(new Common().GetAssemblyDirectory() + "\\" + LOG_FILE_NAME, true);
                writer.WriteLine(string.Format("{0:yyyy/MM/dd HH:mm:ss.fff} [{1}] {2}", DateTime.Now, kind, logstr));
                writer.Close();
            }
        }
    }
}
