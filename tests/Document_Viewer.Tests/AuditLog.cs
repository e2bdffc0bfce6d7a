/*
 * Picks out the conversion audit log's lines that mention a file name, so tests can see that a
 * failure was recorded; when there is no log file yet it gives no lines.
 */
using Document_Viewer.Services;
using System.IO;

namespace Document_Viewer.Tests
{
    internal static class AuditLog
    {
        /// <summary>The audit trail's lines that name the file.</summary>
        public static string[] LinesFor(string fileName)
        {
            string path = PathHelper.GetLogFilePath("conversion_audit.log");
            return File.Exists(path) ? System.Array.FindAll(File.ReadAllLines(path), l => l.Contains(fileName)) : new string[0];
        }
    }
}
