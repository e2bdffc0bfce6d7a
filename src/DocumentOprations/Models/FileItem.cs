/*
 * Holds one file's path and a password for it; Program fills only the path.
 */
namespace DocumentOprations.Models
{
    public class FileItem
    {
        public string FilePath { get; set; }
        public string Password { get; set; }
    }
}
