// Stand-in for the COM object "Scripting.FileSystemObject" (the scripting runtime's file system
// object, not to be had here). Only the member the add-in (023, FolderExists) calls late-bound:
// FolderExists, whether the folder exists.
using System.IO;
using System.Runtime.InteropServices;

namespace Scripting
{
    [ProgId("Scripting.FileSystemObject")]
    public class FileSystemObject
    {
        public bool FolderExists(string FolderSpec) { return Directory.Exists(FolderSpec); }
    }
}
