/*
 * The jobs that check and lay out the build before it is packaged: package name, SDK and
 * certificate, streaming assets, IL2CPP, platform requirements and icons, each run as the start
 * runs it, with the error paths that they rest on.
 */
using System;
using System.IO;
using System.Linq;
using UnityEditor;
using UnityEditor.Lumin.PostProcessor.Tasks;
using UnityEngine.Lumin;
using Xunit;

namespace UnityEngine
{
    // An engine type that a game may use, which implies a privilege.
    public class Microphone
    {
    }
}

namespace Lumin.Tests
{
    /// <summary>
    /// Checks the tasks that validate settings and stage content before packaging. Each task runs
    /// alone on a Project.Context, except where a full Project.Build shows that a failure stops the
    /// build. The three attributed classes feed requirement extraction: a type counts when Game.dll
    /// has a field of it or TypesInScenes.xml lists it. Privileges are merged with those that
    /// engine types such as Microphone imply and with a default. GameUnusedTool is never
    /// referenced, so its level 9 and ControllerPose never show in the results.
    /// </summary>
    [UsesLuminPlatformLevel(5), UsesLuminPrivilege("CameraCapture"), UsesLuminPrivilege("Internet")]
    public class GameCamera
    {
    }

    [UsesLuminPlatformLevel(3), UsesLuminPrivilege("CameraCapture"), UsesLuminPrivilege("PwFoundObjRead")]
    public class GameMenu
    {
    }

    [UsesLuminPlatformLevel(9), UsesLuminPrivilege("ControllerPose")]
    public class GameUnusedTool
    {
    }

    public class TaskTests
    {
        [Fact]
        public void PackageNameIsLowercasedAndTheDefaultOneStopsTheBuild()
        {
            using var project = new Project();
            var ctx = project.Context();
            // Spaces are trimmed and capitals lowercased, with a log line quoting the trimmed name
            // before it is lowercased.
            PlayerSettings.SetApplicationIdentifier(BuildTargetGroup.Lumin, " Com.Example.Game ");
            new VerifyPackageName().Execute(ctx);
            Assert.Equal("com.example.game", ctx.PackageName);
            Assert.Contains("must be all lowercase. Com.Example.Game", project.Log);

            // The default identifier throws during Build before StreamingAssets is staged; the
            // missing folder shows that the build stopped early.
            PlayerSettings.SetApplicationIdentifier(BuildTargetGroup.Lumin, "com.Company.ProductName");
            var e = Assert.Throws<Exception>(() => project.Build());
            Assert.StartsWith("Cannot create a package with the default Bundle Identifer.", e.Message);
            Assert.False(Directory.Exists(Project.kStagingArea + "/Data/StreamingAssets"));
        }

        [Fact]
        public void SigningTakesTheUsersCertificateThenTheSdksInternalOneElseFails()
        {
            using var project = new Project();
            var ctx = project.Context();
            // signPackage with no user certificate path makes the task take the SDK's
            // internal/certs certificate; MLSDK is relative here and comes back resolved against
            // the project root.
            PlayerSettings.Lumin.signPackage = true;
            Project.Write("sdk/internal/certs/internal.cert", "internal");
            Environment.SetEnvironmentVariable("MLSDK", "sdk");
            new VerifyMLSDKTask().Execute(ctx);
            Assert.Equal(Path.Combine(project.Root, "sdk/internal/certs/internal.cert"), ctx.MabuCertificates);
            Assert.Contains("Lumin SDK Found at " + Path.Combine(project.Root, "sdk"), project.Log);

            // A user certificate that exists wins over the internal one and is kept as given, not
            // resolved.
            Project.Write("user.cert", "user");
            PlayerSettings.Lumin.certificatePath = "user.cert";
            new VerifyMLSDKTask().Execute(ctx);
            Assert.Equal("user.cert", ctx.MabuCertificates);

            Environment.SetEnvironmentVariable("MLSDK", Project.Sdk);
            // A user certificate path naming a file that does not exist makes the task throw.
            PlayerSettings.Lumin.certificatePath = "missing.cert";
            var e = Assert.Throws<Exception>(() => new VerifyMLSDKTask().Execute(ctx));
            Assert.StartsWith("Package Signing requires a valid certificate.", e.Message);
        }

        [Fact]
        public void SdkAndThePlatformPackageMustBeThere()
        {
            using var project = new Project();
            var ctx = project.Context();
            // Removing package.json is enough for the task to treat the platform package as
            // absent.
            File.Delete("Packages/com.unity.xr.melrenix/package.json");
            var e = Assert.Throws<Exception>(() => new VerifyMLSDKTask().Execute(ctx));
            Assert.Equal("Cannot locate the 'com.unity.xr.melrenix' package! Has it been installed?", e.Message);

            // The package is still missing, yet the error names MLSDK, so the SDK variable is
            // checked before the package.
            Environment.SetEnvironmentVariable("MLSDK", null);
            e = Assert.Throws<Exception>(() => new VerifyMLSDKTask().Execute(ctx));
            Assert.Contains("MLSDK environment variable", e.Message);
        }

        [Fact]
        public void StreamingAssetsAreInstalledIntoData()
        {
            using var project = new Project();
            // Copies Assets/StreamingAssets into the staged Data folder.
            new InstallStreamingAssetsTask().Execute(project.Context());
            Assert.Equal("level", File.ReadAllText(Project.kStagingArea + "/Data/StreamingAssets/level.txt"));
        }

        [Fact]
        public void Il2CppOutputLandsInTheStagedDataWithFreshMetadata()
        {
            using var project = new Project();
            Project.StageGame(typeof(GameCamera));
            // A stale metadata file shows that the Metadata folder is replaced, so only
            // global-metadata.dat is left.
            Project.Write(Project.kManaged + "/Metadata/old-metadata.dat", "old");
            new IL2CPPCodeGenTask().Execute(project.Context());

            Assert.Equal(new[] { "global-metadata.dat" }, Directory.GetFiles(Project.kManaged + "/Metadata").Select(Path.GetFileName));
            // SymbolMap lists the one staged assembly; native output goes to Data/Native and a
            // Resources folder is created.
            Assert.Equal("Game.dll", File.ReadAllText(Project.kManaged + "/SymbolMap").Trim());
            Assert.True(File.Exists(Project.kStagingArea + "/Data/Native/libil2cpp.so"));
            Assert.True(Directory.Exists(Project.kStagingArea + "/Data/Resources"));
            // The task also sets MLSDK_UNITY to the SDK path in the process environment.
            Assert.Equal(Project.Sdk, Environment.GetEnvironmentVariable("MLSDK_UNITY"));
        }

        [Fact]
        public void PlatformRequirementsComeFromTypesTheGameUses()
        {
            using var project = new Project();
            // GameCamera comes from a Game.dll field and GameMenu only from the scene type list,
            // so this checks that both sources are read.
            Project.StageGame(typeof(GameCamera), typeof(UnityEngine.Microphone));
            Project.Write(Project.kManaged + "/TypesInScenes.xml", "<assemblies><assembly><type fullname=\"Lumin.Tests.GameMenu\" /></assembly></assemblies>");
            var ctx = project.Context();
            new ExtractPlatformRequirementsTask().Execute(ctx);

            // 5 is GameCamera's level, above GameMenu's 3; privileges are merged without
            // duplicates, so CameraCapture appears once, plus AudioCaptureMic for Microphone and
            // LowLatencyLightwear.
            Assert.Equal(5u, ctx.PlatformAPILevel);
            Assert.Equal(new[] { "AudioCaptureMic", "CameraCapture", "Internet", "LowLatencyLightwear", "PwFoundObjRead" }, ctx.RequiredPermissions.OrderBy(p => p));
        }

        [Fact]
        public void PlatformRequirementsFallBackToTheDefaultsAndEngineTypesWhenNoAttributedTypeIsUsed()
        {
            using var project = new Project();
            Project.StageGame(typeof(UnityEngine.Microphone));
            var ctx = project.Context();
            new ExtractPlatformRequirementsTask().Execute(ctx);

            // With no attributed type the level is 2, and the order is kept: the default privilege
            // comes before the one the engine type brings.
            Assert.Equal(2u, ctx.PlatformAPILevel);
            Assert.Equal(new[] { "LowLatencyLightwear", "AudioCaptureMic" }, ctx.RequiredPermissions);
        }

        [Fact]
        public void IconsAreCopiedWithoutMetaFilesOnceBothFoldersAreSet()
        {
            using var project = new Project();
            // With only one icon folder set, nothing is copied and no Icon folder is created.
            PlayerSettings.Lumin.iconPortalFolderPath = "";
            new GenerateIconTask().Execute(project.Context());
            Assert.False(Directory.Exists(Project.kStagingArea + "/Icon"));

            PlayerSettings.Lumin.iconPortalFolderPath = "Icons/Portal";
            new GenerateIconTask().Execute(project.Context());
            // Once both folders are set, each is copied under Icon/ without its .meta files.
            Assert.Equal(new[] { "model.fbx" }, Directory.GetFiles(Project.kStagingArea + "/Icon/Model").Select(Path.GetFileName));
            Assert.Equal("portal", File.ReadAllText(Project.kStagingArea + "/Icon/Portal/portal.fbx"));
        }
    }
}
