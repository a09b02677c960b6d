/*
 * Plays the editor's part in one Lumin build, run in the project folder: takes the output .mpk
 * path and the player and build settings from the command line, loads the game's assemblies
 * staged in Temp/StagingArea/Data/Managed as the editor has them loaded, and calls the start.
 */
using System;
using System.IO;
using System.Reflection;
using UnityEditor;
using UnityEditor.Lumin;

const string kStagingArea = "Temp/StagingArea";
const string kUsage = "usage: Lumin.Example [--app-id ID] [--sign] [--cert FILE] [--icon-model DIR] [--icon-portal DIR]"
    + " [--variation Development|Release] [--auto-run] [--debuggable] [--debugger] [--debug-port N] [--profiler]"
    + " [--builds-folder] OUTPUT.mpk";

var options = BuildOptions.None;
string output = null;
for (int i = 0; i < args.Length; i++)
{
    switch (args[i])
    {
        case "--app-id": PlayerSettings.SetApplicationIdentifier(BuildTargetGroup.Lumin, args[++i]); break;
        case "--sign": PlayerSettings.Lumin.signPackage = true; break;
        case "--cert": PlayerSettings.Lumin.certificatePath = args[++i]; break;
        case "--icon-model": PlayerSettings.Lumin.iconModelFolderPath = args[++i]; break;
        case "--icon-portal": PlayerSettings.Lumin.iconPortalFolderPath = args[++i]; break;
        case "--variation": UserBuildSettings.buildVariation = Enum.Parse<LuminBuildVariation>(args[++i], true); break;
        case "--debuggable": UserBuildSettings.isPackageDebuggable = true; break;
        case "--debugger": UserBuildSettings.launchWithDebugger = true; break;
        case "--debug-port": UserBuildSettings.debugPort = int.Parse(args[++i]); break;
        case "--auto-run": options |= BuildOptions.AutoRunPlayer; break;
        case "--profiler": options |= BuildOptions.ConnectWithProfiler; break;
        case "--builds-folder": options |= BuildOptions.InstallInBuildsFolder; break;
        default: output = args[i]; break;
    }
}
if (output == null || output.StartsWith("--"))
{
    Console.Error.WriteLine(kUsage);
    return 2;
}

// The editor has its own assemblies loaded already; the game's are loaded beside them.
var managed = Path.Combine(kStagingArea, "Data", "Managed");
foreach (var dll in Directory.GetFiles(managed, "*.dll"))
{
    if (!File.Exists(Path.Combine(AppContext.BaseDirectory, Path.GetFileName(dll))))
        Assembly.LoadFrom(Path.GetFullPath(dll));
}

try
{
    new BuildPostprocessor().PostProcess(new BuildPostProcessArgs
    {
        target = BuildTarget.Lumin,
        stagingArea = kStagingArea,
        stagingAreaData = Path.Combine(kStagingArea, "Data"),
        stagingAreaDataManaged = managed,
        playerPackage = Path.Combine(AppContext.BaseDirectory, "PlaybackEngines", "LuminSupport"),
        installPath = Path.GetFullPath(output),
        options = options,
        report = new UnityEditor.Build.Reporting.BuildReport(),
        usedClassRegistry = new RuntimeClassRegistry()
    });
}
catch (Exception e)
{
    Console.Error.WriteLine("Build failed: " + e.Message);
    return 1;
}
return 0;
