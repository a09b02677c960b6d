/*
 * Describes a set of files by directory, file search pattern and whether subfolders are searched.
 * The public constructors turn a recursive flag into a SearchOption, so false searches only the
 * top folder. The constructor without a pattern uses "*", which matches every file.
 */
using IO=System.IO;
using System.Security.Policy;

namespace UnityEditor.Lumin.PostProcessor
{
    public struct PackageFilter
    {
        public string Directory { get; private set; }
        public string FilePattern { get; private set; }
        public IO.SearchOption SearchOption { get; private set; }

        /// <summary>
        /// Only code inside the assembly can pass a SearchOption directly.
        /// </summary>
        internal PackageFilter(string dir, string pattern, IO.SearchOption so)
        {
            Directory = dir;
            FilePattern = pattern;
            SearchOption = so;
        }

        public PackageFilter(string dir, bool recursive = false)
            : this(dir, "*", recursive ? IO.SearchOption.AllDirectories : IO.SearchOption.TopDirectoryOnly)
        {
        }

        public PackageFilter(string dir, string pattern, bool recursive = false)
            : this(dir, pattern, recursive ? IO.SearchOption.AllDirectories : IO.SearchOption.TopDirectoryOnly)
        {
        }
    }
}
