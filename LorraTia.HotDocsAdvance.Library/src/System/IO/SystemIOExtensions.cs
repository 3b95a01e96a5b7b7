/*
 * Renames a file in place: /tmp/a.txt with newName b.txt moves to /tmp/b.txt.
 */
namespace System.IO
{
    public static class SystemIOExtensions
    {
        public static void Rename (this FileInfo fileInfo, string newName)
        {
            fileInfo.MoveTo (Path.Combine(fileInfo.Directory.FullName, newName));
        }
    }
}
