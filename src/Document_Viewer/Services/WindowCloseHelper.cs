/*
 * Closing handler that asks the user to confirm exit. On Yes it sets a static flag and then shuts
 * the application down; the flag lets later Closing events, such as those raised as Shutdown
 * closes the windows, pass without another prompt. The flag is never cleared.
 */
using System.ComponentModel;
using Document_Viewer.ViewModels;
using System.Windows;
using System.Windows.Controls;
using ApplicationConfig;

namespace Document_Viewer.Services
{
    public static class WindowCloseHelper
    {
        private static bool _isApplicationClosing = false;

        public static void Window_Closing(object sender, CancelEventArgs e)
        {
            // Skip if already closing
            if (_isApplicationClosing) return;

            MessageBoxResult result = MessageBox.Show(
                "Are you sure you want to exit?",
                ApplicationConfig.GetObject.GetToolObject().GetToolName(),
                MessageBoxButton.YesNo,
                MessageBoxImage.Question);

            if (result != MessageBoxResult.Yes)
            {
                e.Cancel = true; // only cancel if user chose No
            }
            else
            {
                _isApplicationClosing = true;
                System.Windows.Application.Current.Shutdown();
            }
        }
    }
}
