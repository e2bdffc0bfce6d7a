/*
 * Plain data record with the same six properties as ConversionAuditEntry and no behavior.
 */
namespace Document_Viewer.Models
{
    public class FailedConversion
    {
        public string FileName { get; set; }
        public string SourcePath { get; set; }
        public string DestinationPath { get; set; }
        public string TargetFormat { get; set; }
        public bool Success { get; set; }
        public string Message { get; set; }
    }
}
