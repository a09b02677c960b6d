/*
 * The start that the editor calls once it has laid out the player in the staging area: fills the
 * context from the build arguments and runs the Lumin tasks in order, each shown on the progress
 * bar; the first task that throws stops the build.
 */
using System.IO;
using UnityEditor.Lumin.PostProcessor;
using UnityEditor.Lumin.PostProcessor.Tasks;

namespace UnityEditor.Lumin
{
    public class BuildPostprocessor
    {
        public void PostProcess(BuildPostProcessArgs args)
        {
            var ctx = new PostProcessorContext
            {
                AutoRunPlayer = (args.options & BuildOptions.AutoRunPlayer) != 0,
                ConnectWithProfiler = (args.options & BuildOptions.ConnectWithProfiler) != 0,
                InstallInBuildsFolder = (args.options & BuildOptions.InstallInBuildsFolder) != 0,
                StagingArea = args.stagingArea,
                StagingAreaData = args.stagingAreaData,
                StagingAreaDataManaged = args.stagingAreaDataManaged,
                MabuStaging = args.stagingArea,
                FullyQualifiedProjectRoot = Directory.GetCurrentDirectory(),
                PlayerPackage = args.playerPackage,
                InstallPackageFile = args.installPath,
                BuildTarget = args.target,
                BuildReport = args.report,
                UsedClassRegistry = args.usedClassRegistry
            };

            BasicTask[] tasks =
            {
                new VerifyPackageName(),
                new VerifyMLSDKTask(),
                new VerifyDeviceTask(),
                new InstallStreamingAssetsTask(),
                new IL2CPPCodeGenTask(),
                new ExtractPlatformRequirementsTask(),
                new GenerateIconTask(),
                new PackageBuildTask(),
                new TerminateExistingInstance(),
                new RunBuildTask()
            };
            for (int i = 0; i < tasks.Length; i++)
            {
                EditorUtility.DisplayProgressBar("Building Lumin Player", tasks[i].Name, (float)i / tasks.Length);
                tasks[i].Execute(ctx);
            }
        }
    }
}
