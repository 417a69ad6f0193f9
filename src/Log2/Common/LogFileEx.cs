using System.IO;

namespace Log2.Common
{
    /// <summary>
    /// The process's log file, kept in the temp folder.
    /// </summary>
    public static class LogFileEx
    {
        /// <summary>
        /// Makes "name.log" in the temp folder the log file, creating it where it is missing and
        /// keeping what an earlier run wrote.
        /// </summary>
        public static void Init(string name)
        {
            File.AppendAllText(Path.Combine(Path.GetTempPath(), name + ".log"), "");
        }
    }
}
