/*
 * The jobs that reach the SDK's tools: device check, terminate, package and run, through the start
 * or the task as the start runs it, on the SDK stand-in, whose mldb log shows what was done.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using UnityEditor;
using UnityEditor.Lumin;
using UnityEditor.Lumin.PostProcessor.Tasks;
using Xunit;

namespace Lumin.Tests
{
    /// <summary>
    /// Drives the deploy-side post-processor tasks and whole builds against the SDK folder that
    /// Project points MLSDK at, then checks the console log and mldb.log, which gets one line per
    /// mldb call: ok or failed, then the call's arguments. Each test makes a fresh Project, so the
    /// current directory, environment variables and player settings start out the same. Some tests
    /// run a single task on a context from Project.Context, while others call Project.Build to run
    /// the whole post-processor. The tests change process-wide state, which is why parallel test
    /// runs are disabled in Project.cs.
    /// </summary>
    public class DeployTests
    {
        [Fact]
        public void DeviceCheckKeepsAutoRunOrAsksWhetherToBuildWithoutDeploying()
        {
            // Project leaves MLDB_DEVICES at 1, so the check finds a device and AutoRunPlayer
            // stays true.
            using var project = new Project();
            var ctx = project.Context(autoRun: true);
            new VerifyDeviceTask().Execute(ctx);
            Assert.True(ctx.AutoRunPlayer);

            // With zero devices the task reads a choice from the console, and answer 1 clears
            // AutoRunPlayer so the build goes on without deploying.
            Environment.SetEnvironmentVariable("MLDB_DEVICES", "0");
            Console.SetIn(new StringReader("1\n"));
            new VerifyDeviceTask().Execute(ctx);
            Assert.False(ctx.AutoRunPlayer);

            // AutoRunPlayer is set again because the step above cleared it; answer 2 makes the
            // task throw and abort the build.
            ctx.AutoRunPlayer = true;
            Console.SetIn(new StringReader("2\n"));
            var e = Assert.Throws<Exception>(() => new VerifyDeviceTask().Execute(ctx));
            Assert.Equal("Aborting build and run procedure.", e.Message);
        }

        [Fact]
        public void FailedTerminateIsLoggedAndTheBuildGoesOn()
        {
            using var project = new Project();
            // Nothing is running, so mldb's terminate call fails; the task logs this as an error
            // instead of throwing, and mldb.log shows exactly one failed call.
            new TerminateExistingInstance().Execute(project.Context(autoRun: true));
            Assert.Contains("error: Error terminating existing instance: mldb: error: com.example.game is not running", project.Log);
            Assert.Equal("failed terminate com.example.game\n", project.MldbLog);
        }

        [Fact]
        public void BuildWritesThePackageWithTheManifest()
        {
            using var project = new Project();
            // Game.dll gets a field of type GameCamera, and that type's attributes give the API
            // level 5 and CameraCapture privilege checked in the manifest below.
            Project.StageGame(typeof(GameCamera));
            project.Build();

            using var mpk = ZipFile.OpenRead("game.mpk");
            // Entry names are sorted ordinally so that zip order does not matter; icons end up
            // under Icon/ and native libraries under bin/.
            Assert.Equal(new[] {
                "Data/Managed/Metadata/global-metadata.dat", "Data/StreamingAssets/level.txt", "Data/data.unity3d",
                "Icon/Model/model.fbx", "Icon/Portal/portal.fbx",
                "bin/Player.elf", "bin/libc++_shared.so", "bin/libil2cpp.so", "manifest.xml"
            }, mpk.Entries.Select(e => e.FullName).OrderBy(n => n, StringComparer.Ordinal));
            var manifest = new StreamReader(mpk.GetEntry("manifest.xml").Open()).ReadToEnd();
            Assert.Contains("ml:package=\"com.example.game\"", manifest);
            Assert.Contains("ml:min_api_level=\"5\"", manifest);
            Assert.Contains("<uses-privilege ml:name=\"CameraCapture\" />", manifest);
            Assert.Contains("ml:binary_name=\"bin/Player.elf\"", manifest);
            // The manifest goes into the package but is not left behind in the staging area.
            Assert.False(File.Exists(Project.kStagingArea + "/manifest.xml"));
            Assert.DoesNotContain("warning", project.Log);
        }

        [Fact]
        public void PackagingLogsMabuWarningsAndStopsWithoutTheCppRuntime()
        {
            using var project = new Project();
            // An empty model path means no icons are staged, so mabu reports a warning; Replace
            // folds a double space after the dash so the check holds either way.
            PlayerSettings.Lumin.iconModelFolderPath = "";
            project.Build();
            Assert.Contains("mabu tool reported the following warnings during packaging:", project.Log);
            Assert.Contains("- the package has no icon files", project.Log.Replace("-  ", "- "));

            // An empty sdk folder under the project root, used as MLSDK, has no C++ runtime, so
            // packaging throws.
            Directory.CreateDirectory("sdk");
            Environment.SetEnvironmentVariable("MLSDK", "sdk");
            var e = Assert.Throws<Exception>(() => project.Build());
            Assert.Equal("Unable to locate c++ runtime in Lumin SDK!", e.Message);
        }

        [Fact]
        public void SigningFailsInMabuWhenTheCertificateIsGone()
        {
            using var project = new Project();
            var ctx = project.Context();
            // Only the package task runs here, so the privileges the extract task would fill in
            // are set by hand to none; the certificate file does not exist, so mabu fails and the
            // exception carries its error text after a newline.
            ctx.MabuCertificates = "missing.cert";
            ctx.RequiredPermissions = new string[0];
            var e = Assert.Throws<UnityEditor.Lumin.Utils.CommandInvokationFailure>(() => new PackageBuildTask().Execute(ctx));
            Assert.Equal("Package Build: mabu failed" + Environment.NewLine + "mabu: error: certificate not found: missing.cert", e.Message);
        }

        [Fact]
        public void BuildsFolderOptionMovesDataInsteadOfPackaging()
        {
            using var project = new Project();
            // InstallInBuildsFolder moves the staged Data into build/Lumin/Media/Data and writes
            // no .mpk at all.
            project.Build(BuildOptions.InstallInBuildsFolder);
            Assert.Equal("data", File.ReadAllText("build/Lumin/Media/Data/data.unity3d"));
            Assert.False(Directory.Exists(Project.kStagingArea + "/Data"));
            Assert.False(File.Exists("game.mpk"));
        }

        [Fact]
        public void AutoRunInstallsAndLaunchesThePackageOnTheDevice()
        {
            using var project = new Project();
            // Signing with a certificate file that exists is what allows the deploy; the debugger
            // settings become the -d and -p 1234 launch flags.
            Project.Write("user.cert", "user");
            PlayerSettings.Lumin.signPackage = true;
            PlayerSettings.Lumin.certificatePath = "user.cert";
            UserBuildSettings.launchWithDebugger = true;
            UserBuildSettings.debugPort = 1234;
            // ConnectWithProfiler is what adds the tcp:55000 port forward seen in the log.
            project.Build(BuildOptions.AutoRunPlayer | BuildOptions.ConnectWithProfiler);

            // The calls run in this order: device check, process list, terminate (which fails
            // because nothing is running), port forward, a second device check, then install with
            // -u and launch.
            Assert.Equal(new[] {
                "ok devices", "ok ps", "failed terminate com.example.game", "ok forward tcp:55000 tcp:55000", "ok devices",
                "ok install -u " + Path.Combine(project.Root, "game.mpk") + " com.example.game",
                "ok launch --auto-net-privs -f -d -p 1234 com.example.game"
            }, project.MldbLog.Split('\n', StringSplitOptions.RemoveEmptyEntries));
        }

        [Fact]
        public void UnsignedPackageIsNotDeployed()
        {
            using var project = new Project();
            // Without signPackage the run step logs the signing failure, and mldb.log has no
            // install call.
            project.Build(BuildOptions.AutoRunPlayer);
            Assert.Contains("Signing Failure: In order to Build and Run please provide a cert", project.Log);
            Assert.DoesNotContain("install", project.MldbLog);
        }

        [Fact]
        public void FailedLaunchIsLoggedAsAWarningWithMldbsOutput()
        {
            using var project = new Project();
            PlayerSettings.Lumin.signPackage = true;
            // Only a hand-made game.mpk is present, and its manifest names com.example.other;
            // launching com.example.game then fails in mldb, and the task logs a warning with
            // mldb's error text on a tab-indented line.
            using (var mpk = ZipFile.Open("game.mpk", ZipArchiveMode.Create))
            using (var manifest = new StreamWriter(mpk.CreateEntry("manifest.xml").Open()))
                manifest.Write("<manifest ml:package=\"com.example.other\" />");
            new RunBuildTask().Execute(project.Context(autoRun: true));

            Assert.Contains("warning: Failed to launch application via MLDB Launch!", project.Log);
            Assert.Contains("mldb err:" + Environment.NewLine + "\tmldb: error: package com.example.game is not installed", project.Log);
        }
    }
}
