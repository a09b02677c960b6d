/*
 * The base of every post-processor task: a name, one Execute step on the shared context, and
 * progress messages that reach the editor's progress bar under the task's name.
 */
namespace UnityEditor.Lumin.PostProcessor
{
    abstract class BasicTask
    {
        public abstract string Name { get; }

        public abstract void Execute(PostProcessorContext ctx);

        protected void EmitProgressUpdate(string message, float progress = 0f)
        {
            EditorUtility.DisplayProgressBar(Name, message, progress);
        }
    }
}
