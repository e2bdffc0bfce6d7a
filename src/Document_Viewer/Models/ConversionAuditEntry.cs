/*
 * Plain data record of one conversion attempt: file name, source and destination paths, target
 * format, success flag and message.
 */
namespace Document_Viewer.Models
{
    public class ConversionAuditEntry
    {
        public string FileName { get; set; }
        public string SourcePath { get; set; }
        public string DestinationPath { get; set; }
        public string TargetFormat { get; set; }
        public bool Success { get; set; }
        public string Message { get; set; } // Error or success message
    }
}
