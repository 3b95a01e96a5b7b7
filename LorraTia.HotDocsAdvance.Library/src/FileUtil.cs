/*
 * Tells whether a path is on a network share, either through a UNC root or through a drive whose
 * type is Network.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Net.Http.Headers;


namespace LorraTia.HotDocsAdvance.Library
{
    public static class FileUtil
    {

        public static bool IsUnc(string path)
        {
            var root = Path.GetPathRoot(path);
            if (root.StartsWith(@"\\")) return true;

            // Needs a rooted path, because a relative path gives an empty root, which DriveInfo
            // does not accept.
            var driveInfo = new DriveInfo(root);

            if (driveInfo.DriveType == DriveType.Network)
                return true;

            return false;
        }


    }
}
