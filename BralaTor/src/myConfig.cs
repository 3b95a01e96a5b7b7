using System;
using System.IO;

namespace BralaTor
{
    public static class myConfig
    {
        /// <summary>The root folder of the document files (setting "folder"), ending with a separator;
        /// a relative folder is taken from the program's folder.</summary>
        public static String getDocFolder()
        {
            String folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Properties.Settings.Default.folder);
            return folder.EndsWith(Path.DirectorySeparatorChar.ToString()) ? folder : folder + Path.DirectorySeparatorChar;
        }
    }
}
