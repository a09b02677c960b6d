/*
 * When auto-run is on, asks mldb to terminate the app with the identifier set for the Lumin
 * target; a failed terminate is logged as an error and the build goes on.
 */
using System.Diagnostics;
using System.Linq;

namespace UnityEditor.Lumin.PostProcessor.Tasks {
    class TerminateExistingInstance : BasicTask {
        private SDK _SDK;

        public override void Execute(PostProcessorContext ctx) {
            if (ctx.AutoRunPlayer) {
                _SDK = ctx.SDK;
                // The identifier is read untrimmed and not lowercased, unlike the package name
                // that VerifyPackageName places in the context.
                var mldbTerminate = CreateMLDBCommand("terminate", PlayerSettings.GetApplicationIdentifier(UnityEditor.BuildTargetGroup.Lumin));
                try {
                    Utils.Command.Run(mldbTerminate, null, "", true);
                }
                catch (Utils.CommandInvokationFailure ex) {
                    UnityEngine.Debug.LogError("Error terminating existing instance: " + ex.Message);
                }
            }
        }

        public override string Name {
            get {
                return "Terminating Existing Instance";
            }
        }

        ProcessStartInfo CreateMLDBCommand(params string[] arguments) {
            var cmd = new ProcessStartInfo();
            cmd.CreateNoWindow = true;
            cmd.FileName = _SDK.Mldb.Path;
            cmd.Arguments = string.Join(" ",
                                arguments
                                    .Select(a => string.Format("\"{0}\"", a))
                                    .ToArray());
            return cmd;
        }
    }
}
