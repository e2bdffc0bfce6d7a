using System.Runtime.InteropServices;

namespace DocumentOprations.Views
{
    /// <summary>
    /// The preview page's window.external: the shell calls RequestNextPage when the viewer nears
    /// the bottom.
    /// </summary>
    [ComVisible(true)]
    public class PreviewScriptBridge
    {
        private readonly MainWindow _window;

        public PreviewScriptBridge(MainWindow window)
        {
            _window = window;
        }

        public void RequestNextPage()
        {
            _window.LoadNextPdfPageBatch();
        }
    }
}
