/*
 * Static identity values for the tool, exposed through ITool: GetToolIndex returns ToolId and
 * GetToolName returns ToolName, both read on each call.
 */
using System;

namespace Document_Viewer.ToolDetails
{
    public class CToolDetails : ApplicationConfig.ITool
    {
        /// <summary>
        /// ToolTitle is get-only while ToolName is a writable field, so changing ToolName alters
        /// GetToolName's result but not ToolTitle.
        /// </summary>
        public static string ToolTitle { get; } = "Solrevo Document Viewer";
        public static string ToolName = "Solrevo Document Viewer";
        public static int ToolId = 31;

        public static string ModuleName = "Document Viewer";
        public static int ModuleId = 31;

        public static String aboutLink = "https://solrevo.com";
        public static String contactLink = "https://solrevo.com";

        public static String buyNowLink = "https://solrevo.com/products/document-viewer/buy-online";
        public static String websiteLinks = "https://solrevo.com";

        public int GetToolIndex() => ToolId;
        public string GetToolName() => ToolName;
    }

}
