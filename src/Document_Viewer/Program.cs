/*
 * Starts the viewer: each command-line argument becomes a FileItem with no password, and the list
 * goes to a MainWindow whose Closing is handled by WindowCloseHelper.
 */
using Document_Viewer.Services;
using DocumentOprations.Models;
using DocumentOprations.Views;
using System;
using System.Collections.ObjectModel;
using System.Windows;

namespace Document_Viewer
{
    public static class Program
    {
        /// <summary>
        /// WPF needs the single-threaded apartment this attribute gives Main.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            var files = new ObservableCollection<FileItem>();
            foreach (string path in args)
                files.Add(new FileItem { FilePath = path });

            var window = new MainWindow(files);
            window.Closing += WindowCloseHelper.Window_Closing;
            new Application().Run(window);
        }
    }
}
