/*
 * Contract for an object that reports a tool's index and its name.
 */
namespace ApplicationConfig
{
    public interface ITool
    {
        int GetToolIndex();
        string GetToolName();
    }
}
