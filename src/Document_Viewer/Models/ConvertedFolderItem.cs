/*
 * Holds one folder path string and nothing else.
 */
namespace Document_Viewer.Models
{
    public class ConvertedFolderItem
    {
        public string FolderPath { get; set; }
    }
}
