/*
 * Stands in for the game engine's editor: the player settings, build arguments, file helpers,
 * streaming assets step, dialog and progress bar that the Lumin post-processor calls. Files are
 * real files; the dialog and progress bar are on the console.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEditor
{
    public enum BuildTargetGroup { Lumin }

    public enum BuildTarget { Lumin }

    [Flags]
    public enum BuildOptions
    {
        None = 0,
        AutoRunPlayer = 1,
        ConnectWithProfiler = 2,
        InstallInBuildsFolder = 4
    }

    public class RuntimeClassRegistry
    {
    }

    /// <summary>
    /// What the editor hands the platform's post-processor once the player is laid out in the
    /// staging area.
    /// </summary>
    public class BuildPostProcessArgs
    {
        public BuildTarget target;
        public string stagingArea;
        public string stagingAreaData;
        public string stagingAreaDataManaged;
        public string playerPackage;
        public string installPath;
        public BuildOptions options;
        public Build.Reporting.BuildReport report;
        public RuntimeClassRegistry usedClassRegistry;
    }

    public static class PlayerSettings
    {
        static readonly Dictionary<BuildTargetGroup, string> s_Identifiers = new Dictionary<BuildTargetGroup, string>();

        public static string GetApplicationIdentifier(BuildTargetGroup group)
        {
            return s_Identifiers.TryGetValue(group, out var id) ? id : "com.Company.ProductName";
        }

        public static void SetApplicationIdentifier(BuildTargetGroup group, string identifier)
        {
            s_Identifiers[group] = identifier;
        }

        public static class Lumin
        {
            public static bool signPackage { get; set; }
            public static string certificatePath { get; set; } = "";
            public static string iconModelFolderPath { get; set; } = "";
            public static string iconPortalFolderPath { get; set; } = "";
        }
    }

    public static class FileUtil
    {
        public static void CopyFileOrDirectory(string source, string dest)
        {
            if (!Directory.Exists(source))
            {
                File.Copy(source, dest, true);
                return;
            }
            Directory.CreateDirectory(dest);
            foreach (var entry in Directory.GetFileSystemEntries(source))
                CopyFileOrDirectory(entry, Path.Combine(dest, Path.GetFileName(entry)));
        }

        public static void MoveFileOrDirectory(string source, string dest)
        {
            if (Directory.Exists(source))
                Directory.Move(source, dest);
            else
                File.Move(source, dest);
        }

        public static bool DeleteFileOrDirectory(string path)
        {
            if (Directory.Exists(path))
                Directory.Delete(path, true);
            else if (File.Exists(path))
                File.Delete(path);
            else
                return false;
            return true;
        }

        public static void CreateOrCleanDirectory(string dir)
        {
            DeleteFileOrDirectory(dir);
            Directory.CreateDirectory(dir);
        }
    }

    public static class Unsupported
    {
        /// <summary>The editor's own folder; the stand-in takes the folder it runs in.</summary>
        public static string GetBaseUnityDeveloperFolder()
        {
            return Directory.GetCurrentDirectory();
        }
    }

    public static class PostprocessBuildPlayer
    {
        /// <summary>Copies the project's Assets/StreamingAssets, where there is one, into the folder.</summary>
        public static void InstallStreamingAssets(string stagingAreaDataPath)
        {
            const string kStreamingAssets = "Assets/StreamingAssets";
            if (Directory.Exists(kStreamingAssets))
                FileUtil.CopyFileOrDirectory(kStreamingAssets, Path.Combine(stagingAreaDataPath, "StreamingAssets"));
        }
    }

    public static class EditorUtility
    {
        public static void DisplayProgressBar(string title, string info, float progress)
        {
            Console.WriteLine("[{0}] {1} ({2:P0})", title, info, progress);
        }

        /// <summary>
        /// Shows the message; with a cancel label it reads the answer from the console, "1" for ok,
        /// and without one it only shows the ok label and answers true.
        /// </summary>
        public static bool DisplayDialog(string title, string message, string ok, string cancel = "")
        {
            Console.WriteLine("{0}: {1}", title, message);
            if (string.IsNullOrEmpty(cancel))
            {
                Console.WriteLine("[{0}]", ok);
                return true;
            }
            Console.Write("1) {0}  2) {1}: ", ok, cancel);
            return Console.ReadLine()?.Trim() == "1";
        }
    }
}

namespace UnityEditor.Build.Reporting
{
    public class BuildReport
    {
    }
}
