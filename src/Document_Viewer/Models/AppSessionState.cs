/*
 * Process-wide static selection state: a FileItem list and a case-sensitive extension set, both
 * replaceable and mutable by any caller.
 */
using DocumentOprations.Models;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Document_Viewer.Models
{
    public static class AppSessionState
    {
        public static ObservableCollection<FileItem> SelectedFiles { get; set; } = new ObservableCollection<FileItem>();

        public static HashSet<string> _selectedExtensions = new HashSet<string>();
    }
}
