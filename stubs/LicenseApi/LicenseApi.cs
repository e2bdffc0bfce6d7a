// Stand-in for the maker's licensing library. Its licence server can't be reached from here, so
// this stand-in never finds a licence: every edition query answers the unlicensed Demo edition.
namespace LicenseApi
{
    public enum ToolVersion
    {
        Demo,
        Trialware,
        Registered,
        IndividualTool,
        Pro
    }

    public class LicenseController
    {
        public LicenseController(int toolIndex, string toolName)
        {
        }
    }

    public static class LicenseHelper
    {
        /// <summary>
        /// Always ToolVersion.Demo: no licence is ever found.
        /// </summary>
        public static ToolVersion GetCurrentToolVersion(int toolIndex) => ToolVersion.Demo;
    }
}
