/*
 * Records each conversion as one tab-separated line in the conversion audit log. AddEntry builds a
 * ConversionAuditEntry, flattens line breaks in the message and asks PathHelper for the log path.
 * It then appends a timestamp, the names, paths and format, Success or Failed, and the message.
 * Any exception is swallowed.
 */
using Document_Viewer.Models;
using Document_Viewer.Services;
using System;
using System.IO;

namespace Document_Viewer.Common
{
    /// <summary>
    /// Appends one tab-separated line per conversion to Logs/conversion_audit.log. Never throws.
    /// </summary>
    public class ConversionAuditService
    {
        public void AddEntry(string fileName, string sourcePath, string destinationPath, string targetFormat, bool success, string message)
        {
            try
            {
                // Replacing CR and LF keeps one entry per line: a message "Bad\r\nfile" is written
                // as "Bad  file", and a null message becomes an empty field.
                var entry = new ConversionAuditEntry
                {
                    FileName = fileName,
                    SourcePath = sourcePath,
                    DestinationPath = destinationPath,
                    TargetFormat = targetFormat,
                    Success = success,
                    Message = (message ?? "").Replace("\r", " ").Replace("\n", " ")
                };

                string path = PathHelper.GetLogFilePath("conversion_audit.log");
                // When PathHelper gives no path, the entry is dropped without a trace.
                if (path == null)
                    return;

                File.AppendAllText(path, string.Join("\t",
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), entry.FileName, entry.SourcePath, entry.DestinationPath,
                    entry.TargetFormat, entry.Success ? "Success" : "Failed", entry.Message) + Environment.NewLine);
            }
            catch
            {
                // The audit trail must never break the conversion.
            }
        }
    }
}
