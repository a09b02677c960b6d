/*
 * Copies the project's streaming assets into the staged data folder as one build step.
 */
using IO=System.IO;

namespace UnityEditor.Lumin.PostProcessor.Tasks
{
    class InstallStreamingAssetsTask : BasicTask
    {
        public override void Execute(PostProcessorContext ctx)
        {
            PostprocessBuildPlayer.InstallStreamingAssets(ctx.StagingAreaData); 
        }

        public override string Name => "Install Streaming Assets";
    }
}
