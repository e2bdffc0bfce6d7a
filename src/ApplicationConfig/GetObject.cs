/*
 * Creates a new CToolDetails on each call and returns it as an ITool.
 */
using Document_Viewer.ToolDetails;

namespace ApplicationConfig
{
    public static class GetObject
    {
        public static ITool GetToolObject() => new CToolDetails();
    }
}
