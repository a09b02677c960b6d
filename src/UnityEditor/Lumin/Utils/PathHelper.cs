/*
 * Path helpers for the tasks: joining parts, turning either kind of slash into this system's
 * separator, and making a file under a folder relative to that folder.
 */
using System.IO;

namespace UnityEditor.Lumin.Utils
{
    static class PathHelper
    {
        public static string Combine(params string[] parts)
        {
            return Path.Combine(parts);
        }

        public static string ToSystemPath(this string path)
        {
            return path.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// A path under the prefix folder (taken from the current directory when relative) becomes
        /// its path relative to that folder; any other path is returned as it is.
        /// </summary>
        public static string TrimPathPrefix(string path, string prefix)
        {
            var folder = Path.GetFullPath(prefix).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return path.StartsWith(folder) ? path.Substring(folder.Length) : path;
        }
    }
}
