/*
 * Runs IL2CPP code generation on the staged data, then copies embedded resource files into
 * Resources under the data folder. Metadata files go into a cleaned Metadata folder under the
 * managed folder. A final call passes the Native folder and the managed folder for the symbol map
 * file.
 */
using IO=System.IO;
using UnityEditor.Lumin.IL2CPP;
using UnityEditor.Lumin.Utils;
using UnityEditorInternal;

namespace UnityEditor.Lumin.PostProcessor.Tasks
{
    class IL2CPPCodeGenTask : BasicTask
    {
        public override void Execute(PostProcessorContext ctx)
        {
            var stagingArea = ctx.StagingArea;
            var stagingAreaData = ctx.StagingAreaData;
            var stagingAreaDataManaged = ctx.StagingAreaDataManaged;
            var metadataStagingAreaDataManaged = PathHelper.Combine(stagingAreaDataManaged, "Metadata");
            var nativeArea = PathHelper.Combine(stagingArea, "Native");
            var resourcesStagingAreaData = PathHelper.Combine(stagingAreaData, "Resources");

            EmitProgressUpdate("Performing IL2CPP Code Generation");

            // The variable is set for the whole editor process before IL2CPP runs, so every later
            // step also sees this SDK path.
            System.Environment.SetEnvironmentVariable("MLSDK_UNITY", ctx.SDK.Path);
            var platformProvider = new LuminIl2CppPlatformProvider(ctx.BuildTarget, ctx.PlayerPackage, ctx.BuildReport);
            IL2CPPUtils.RunIl2Cpp(stagingAreaData, platformProvider, null, ctx.UsedClassRegistry);
            IL2CPPUtils.CopyEmbeddedResourceFiles(stagingAreaData, resourcesStagingAreaData);

            // Cleaning the folder first stops metadata from an earlier build from mixing with the
            // new files.
            FileUtil.CreateOrCleanDirectory(metadataStagingAreaDataManaged);
            IL2CPPUtils.CopyMetadataFiles(stagingAreaData, metadataStagingAreaDataManaged);
            IL2CPPUtils.CopySymmapFile(nativeArea, stagingAreaDataManaged);
        }

        public override string Name => "IL2CPP Code Generation";
    }
}
