/*
 * Bundles the file list and the tool version for a view; the constructor keeps the given
 * collection itself, so later additions to it show through.
 */
using DocumentOprations.Models;
using LicenseApi;
using System.Collections.ObjectModel;

namespace DocumentOprations.ViewModels
{
    public class MainViewModel
    {
        public ObservableCollection<FileItem> Files { get; }
        public ToolVersion ToolVersion { get; }

        public MainViewModel(ObservableCollection<FileItem> files, ToolVersion toolVersion)
        {
            Files = files;
            ToolVersion = toolVersion;
        }
    }
}
