/*
 * Builds a path inside a Logs folder next to the executing assembly, creating the folder first;
 * any failure, such as a denied directory creation, returns null instead of throwing, so callers
 * must check for null.
 */
using System.IO;
using System.Reflection;

namespace Document_Viewer.Services
{
    public static class PathHelper
    {
        public static string GetLogFilePath(string fileName)
        {
            try
            {
                string dllPath = Assembly.GetExecutingAssembly().Location;
                string dllFolder = Path.GetDirectoryName(dllPath);
                string logsFolder = Path.Combine(dllFolder, "Logs");

                // Create Logs directory if it doesn't exist
                if (!Directory.Exists(logsFolder))
                {
                    Directory.CreateDirectory(logsFolder);
                }

                return Path.Combine(logsFolder, fileName);
            }
            catch
            {
                return null;
            }
        }
    }
}
