using Document_Viewer.Services;
using System;
using System.IO;

namespace Document_Viewer.Common
{
    /// <summary>
    /// Appends timestamped lines to Logs/&lt;name&gt;.log beside the program. Never throws.
    /// </summary>
    public class LogGenerator
    {
        private readonly string _fileName;

        public LogGenerator(string name)
        {
            _fileName = name + ".log";
        }

        public void WriteLog(string message, int line = 0, string method = null)
        {
            try
            {
                string path = PathHelper.GetLogFilePath(_fileName);
                if (path == null)
                    return;

                string where = method == null ? "" : $" [{method}:{line}]";
                File.AppendAllText(path, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}{where} {message}{Environment.NewLine}");
            }
            catch
            {
                // Logging must never break the caller.
            }
        }
    }
}
