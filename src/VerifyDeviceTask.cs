/*
 * When auto-run is on, checks that mldb lists at least one device and that its "ps" command
 * succeeds. On either failure the user is asked whether to continue; continuing clears the
 * context's AutoRunPlayer flag, so later tasks that check it, such as the terminate and run tasks,
 * skip deployment, while aborting throws to stop the build.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;

namespace UnityEditor.Lumin.PostProcessor.Tasks {
    using UnityEditor.Lumin.Utils;

    class VerifyDeviceTask : BasicTask {
        private SDK _SDK;

        public override void Execute(PostProcessorContext ctx) {
            if (ctx.AutoRunPlayer) {
                _SDK = ctx.SDK;

                var mldbDeviceQueryCmd = CreateMLDBCommand("devices");
                var results = Command.Run(mldbDeviceQueryCmd, null, "Error testing available devices");
                // An empty device list still contains the header's "device", giving 1 match and so
                // 0 devices.
                int numDevicesFound = Regex.Matches(results, "device").Count - 1; // dont count the "device" in "List of devices attached"
                if (numDevicesFound < 1) {
                    PresentBuildAbortOption(ctx, "Unable to verify a device is connected for auto-run.");
                } else {
                    var mldbOOBECheckCmd = CreateMLDBCommand("ps");
                    try {
                        // Only whether the command succeeds matters; its output is discarded.
                        Command.Run(mldbOOBECheckCmd, null, "Error testing oobe status");
                    } catch (CommandInvokationFailure s) {
                        PresentBuildAbortOption(ctx, s.Message);
                    }
                }
            }
        }

        public override string Name {
            get {
                return "Verifying Connected Device";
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

        /// <summary>
        /// Both callers use the default cancelAutoRun of true, so the question ends with " without
        /// deploying?"; a false prompt result throws, and any other result keeps the build going.
        /// </summary>
        void PresentBuildAbortOption(PostProcessorContext ctx, string detail, bool cancelAutoRun = true) {
            var m = detail + "  Would you like to continue the build" + (cancelAutoRun ? " without deploying?" : "?");
            if (!DialogHelper.Prompt("Device Status", m, "Continue Build", "Abort Build")) {
                throw new Exception("Aborting build and run procedure.");
            } else {
                if (cancelAutoRun) {
                    ctx.AutoRunPlayer = false;
                }
            }
        }
    }
}
