using System;
using System.Reflection;
using System.IO;

namespace RemoteBatteryWatcherWM
{
    public class Common
    {
        /// <summary>
        /// 実行ファイルがあるディレクトリへのパスを返すメソッド
        /// </summary>
        public string GetAssemblyDirectory()
        {
            Assembly asm = Assembly.GetExecutingAssembly();
            // CodeBase is a file:// URI on the desktop framework, so its local path is used. The
            // directory has no trailing separator, so callers append "\\".
            return Path.GetDirectoryName(new Uri(asm.GetName().CodeBase).LocalPath);
        }

        /// <summary>
        /// 実行ファイルへのパスを返すメソッド
        /// </summary>
        public string GetAssemblyPath()
        {
            Assembly asm = Assembly.GetExecutingAssembly();

            // The local path of the executable's CodeBase, a file:// URI on the desktop framework.
            // The scheduled launch uses it as the application to start.
            return new Uri(asm.GetName().CodeBase).LocalPath;

        }
    }
}
