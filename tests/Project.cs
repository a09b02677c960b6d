/*
 * A small Lumin project folder, laid out as the editor leaves it before the post-processor runs
 * and made anew for each test: it is the current directory, MLSDK points at the SDK stand-in, the
 * settings are reset and the console is captured so that the log can be read.
 */
using System;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using UnityEditor;
using UnityEditor.Lumin;
using UnityEditor.Lumin.PostProcessor;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Lumin.Tests
{
    /// <summary>
    /// Sets up and removes a throwaway project for each test. The constructor makes a temp folder
    /// and makes it the current directory, writes the files the post-processor reads, points MLSDK,
    /// MLDB_LOG and MLDB_DEVICES at test values, resets the Lumin player and user build settings,
    /// and redirects console input and output. Tests then run single tasks through Context or the
    /// whole post-processor through Build, both with the same staging paths, and read Log and
    /// MldbLog. Current directory, environment, settings and console are process-wide, so tests
    /// cannot run in parallel, and Dispose must run to restore the directory and output and delete
    /// the folder.
    /// </summary>
    sealed class Project : IDisposable
    {
        /// <summary>
        /// These paths are relative, so they point under Root only while Root is the current
        /// directory.
        /// </summary>
        public const string kStagingArea = "Temp/StagingArea";
        public const string kManaged = kStagingArea + "/Data/Managed";

        /// <summary>
        /// Worked out once per test run by walking up from the test output folder.
        /// </summary>
        public static readonly string Sdk = FindSdk(AppContext.BaseDirectory);
        static readonly string s_PlayerPackage = Path.Combine(AppContext.BaseDirectory, "PlaybackEngines", "LuminSupport");

        /// <summary>
        /// Each instance gets its own new temp folder, and Dispose deletes it with everything in
        /// it.
        /// </summary>
        public readonly string Root = Directory.CreateTempSubdirectory("lumin").FullName;
        /// <summary>
        /// Field initializers run before the constructor body changes directory, so this holds the
        /// caller's directory for Dispose to return to.
        /// </summary>
        readonly string m_OldDirectory = Directory.GetCurrentDirectory();
        readonly StringWriter m_Log = new StringWriter();

        public string Log => m_Log.ToString();
        /// <summary>
        /// MLDB_LOG points at this file; until some mldb call has written it, an empty string is
        /// returned.
        /// </summary>
        public string MldbLog => File.Exists("mldb.log") ? File.ReadAllText("mldb.log") : "";

        public Project()
        {
            // Every path written below is relative, so the directory has to change first.
            Directory.SetCurrentDirectory(Root);
            // An empty package.json is enough for VerifyMLSDKTask to find the platform package;
            // TaskTests deletes it to reach the error path.
            Write("Packages/com.unity.xr.melrenix/package.json", "{}");
            Write("Assets/StreamingAssets/level.txt", "level");
            // The staged player data and an empty TypesInScenes list, which
            // ExtractPlatformRequirementsTask reads.
            Write(kStagingArea + "/Data/data.unity3d", "data");
            Write(kManaged + "/TypesInScenes.xml", "<assemblies />");
            Write("Icons/Model/model.fbx", "model");
            // The .meta file lets the icon test check that meta files are not copied.
            Write("Icons/Model/model.fbx.meta", "meta");
            Write("Icons/Portal/portal.fbx", "portal");
            Environment.SetEnvironmentVariable("MLSDK", Sdk);
            Environment.SetEnvironmentVariable("MLDB_LOG", Path.Combine(Root, "mldb.log"));
            // One device by default, so device checks pass unless a test sets the value to 0.
            Environment.SetEnvironmentVariable("MLDB_DEVICES", "1");
            PlayerSettings.SetApplicationIdentifier(BuildTargetGroup.Lumin, "com.example.game");
            // These settings are static and carry over between tests, so each one is reset here.
            PlayerSettings.Lumin.signPackage = false;
            PlayerSettings.Lumin.certificatePath = "";
            PlayerSettings.Lumin.iconModelFolderPath = "Icons/Model";
            PlayerSettings.Lumin.iconPortalFolderPath = "Icons/Portal";
            UserBuildSettings.buildVariation = LuminBuildVariation.Release;
            UserBuildSettings.isPackageDebuggable = false;
            UserBuildSettings.launchWithDebugger = false;
            // All console output collects in m_Log for Log; input starts empty, so a prompt reads
            // end of input unless a test supplies answers.
            Console.SetOut(m_Log);
            Console.SetIn(new StringReader(""));
        }

        static string FindSdk(string folder)
        {
            var sdk = Path.Combine(folder, "stubs", "mlsdk");
            // Returns the first stubs/mlsdk found at or above folder; if there is none, the walk
            // reaches the root, GetDirectoryName returns null and Path.Combine throws.
            return Directory.Exists(sdk) ? sdk : FindSdk(Path.GetDirectoryName(folder));
        }

        public static void Write(string path, string text)
        {
            // The full path is taken first because a bare file name such as user.cert has an empty
            // directory name; CreateDirectory does nothing if the folder already exists.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllText(path, text);
        }

        /// <summary>Stages Game.dll, whose one class has a field of each type given.</summary>
        public static void StageGame(params Type[] usedTypes)
        {
            // PersistedAssemblyBuilder allows the dynamic assembly to be saved to a file; it
            // references the running runtime's core library.
            var assembly = new PersistedAssemblyBuilder(new AssemblyName("Game"), typeof(object).Assembly);
            var type = assembly.DefineDynamicModule("Game").DefineType("Game.Main", TypeAttributes.Public);
            foreach (var used in usedTypes)
                type.DefineField(used.Name, used, FieldAttributes.Public);
            type.CreateType();
            // Saved into the managed staging folder, which IL2CPP generation and requirement
            // extraction read.
            assembly.Save(kManaged + "/Game.dll");
        }

        /// <summary>The context as the start fills it, with the SDK as VerifyMLSDKTask sets it.</summary>
        public PostProcessorContext Context(bool autoRun = false)
        {
            // The paths match the ones Build passes to the post-processor, so a single task sees
            // the same layout as a full build.
            return new PostProcessorContext
            {
                AutoRunPlayer = autoRun,
                StagingArea = kStagingArea,
                StagingAreaData = kStagingArea + "/Data",
                StagingAreaDataManaged = kManaged,
                MabuStaging = kStagingArea,
                FullyQualifiedProjectRoot = Root,
                PlayerPackage = s_PlayerPackage,
                PackageName = "com.example.game",
                InstallPackageFile = Path.Combine(Root, "game.mpk"),
                SDK = SDK.Find()
            };
        }

        public void Build(BuildOptions options = BuildOptions.None)
        {
            // installPath is absolute under Root; the options pick the deploy, builds-folder or
            // profiler behaviour in the tests.
            new BuildPostprocessor().PostProcess(new BuildPostProcessArgs
            {
                target = BuildTarget.Lumin,
                stagingArea = kStagingArea,
                stagingAreaData = kStagingArea + "/Data",
                stagingAreaDataManaged = kManaged,
                playerPackage = s_PlayerPackage,
                installPath = Path.Combine(Root, "game.mpk"),
                options = options
            });
        }

        public void Dispose()
        {
            // Output goes to a new auto-flushing standard output writer, and the directory is
            // restored first so Root is no longer current when it is deleted.
            Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
            Directory.SetCurrentDirectory(m_OldDirectory);
            Directory.Delete(Root, true);
        }
    }
}
