using System.Reflection;
using System.IO;

namespace RemoteBatteryWatcherWM
{
    public class Common
    {
        /// <summary>
        /// 実行ファイルがあるディレクトリへのパスを返すメソッド
        /// </summary>
        public string GetAssmblyDirecrtory()
        {
            Assembly asm = Assembly.GetExecutingAssembly();
            // This is the directory part of the executing assembly's CodeBase, without a trailing
            // separator, so callers append "\\".
            return Path.GetDirectoryName(asm.GetName().CodeBase);
        }

        /// <summary>
        /// 実行ファイルへのパスを返すメソッド
        /// </summary>
        public string GetAssmblyPath()
        {
            Assembly asm = Assembly.GetExecutingAssembly();

            // The full CodeBase path of the executable. The scheduled launch uses it as the
            // application to start.
            return asm.GetName().CodeBase;

        }
    }
}
