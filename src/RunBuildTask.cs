/*
 * Installs and launches the built package on a connected device through the mldb tool when
 * auto-run is on. It forwards TCP port 55000, counts attached devices from the "devices" output,
 * installs the package, then builds launch arguments from the debug and profiler settings. A
 * failed launch is logged as a warning with the tool's output instead of ending the build.
 */
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEditor.Lumin.Utils;
using System.Text;
using UnityEditor.Lumin;
using System.Collections.Generic;
using UnityEditor.Lumin.Packaging;
using UnityEditor;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace UnityEditor.Lumin.PostProcessor.Tasks {
    class RunBuildTask : BasicTask {

        string _InstallPackage;
        SDK _SDK;
        private const string kDeployErrorMessage = "Unable to deploy due to missing connection to device. Confirm that the device is 'On' and connected to the development machine.";
        private const string kUnsignedPackageErrorMessage = "In order to Build and Run please provide a cert and check Sign Package option in the Build Settings";

        public override void Execute(PostProcessorContext ctx) {
            // If user does not provide a cert and also does not check Sign Package
            // Do not try to 'Build & Run' because an unsigned MPK could not be launched
            if(!PlayerSettings.Lumin.signPackage){
                if (DialogHelper.Prompt("Signing Failure", kUnsignedPackageErrorMessage, "Ok", "", false)){
                    return;
                }
            }
            _InstallPackage = ctx.InstallPackageFile.ToSystemPath();
            _SDK = ctx.SDK;

            if (ctx.AutoRunPlayer) {
                var mldbSetupPFCmd = CreateMLDBCommand("forward", "tcp:55000", "tcp:55000");
                Command.Run(mldbSetupPFCmd, null, "Error Setting Up Port Forwarding!");

                var mldbDeviceQueryCmd = CreateMLDBCommand("devices");
                var results = Command.Run(mldbDeviceQueryCmd, null, "Error testing available devices");
                // Every occurrence of "device" is counted, minus one for the header; "List of
                // devices attached" plus one line ending in "device" gives 2 matches and so 1
                // device.
                int numDevicesFound = Regex.Matches(results, "device").Count - 1; // dont count the "device" in "List of devices attached"

                if (numDevicesFound < 1) {
                    Debug.LogError(kDeployErrorMessage);
                    return;
                }

                // Failures of the forwarding, device query and install commands are not caught
                // here, so they propagate out of Execute.
                var mldbInstallCmd = CreateMLDBCommand("install", "-u", _InstallPackage);
                Command.Run(mldbInstallCmd, null, "Error running MLDB install");

                // With a debuggable package and launchWithDebugger on port 1234 the arguments
                // become launch --auto-net-privs -f -d -p 1234 followed by the package name.
                var mldbLaunchArgs = new List<string>();
                mldbLaunchArgs.Add("launch");
                if (UserBuildSettings.isPackageDebuggable || ctx.ConnectWithProfiler){
                    mldbLaunchArgs.Add("--auto-net-privs");
                }
                mldbLaunchArgs.Add("-f");
                if (UserBuildSettings.launchWithDebugger) {
                    mldbLaunchArgs.Add("-d");
                    mldbLaunchArgs.Add("-p");
                    mldbLaunchArgs.Add(UserBuildSettings.debugPort.ToString());
                }
                mldbLaunchArgs.Add(ctx.PackageName);

                try {
                    var mldbLaunchCmd = CreateMLDBCommand(mldbLaunchArgs.ToArray());
                    Command.Run(mldbLaunchCmd, null, "Error Launching Application!");
                } catch (CommandInvokationFailure f) {
                    var sb = new StringBuilder();

                    sb.AppendLine("Failed to launch application via MLDB Launch!");
                    sb.AppendLine(string.Format("Launch failed with '{0} {1}'", f.Command, f.Args));
                    sb.AppendLine("mldb out:");
                    foreach(var entry in f.StdOut) {
                        sb.AppendLine(string.Format("\t{0}", entry));
                    }

                    sb.AppendLine("mldb err:");
                    foreach (var entry in f.StdErr) {
                        sb.AppendLine(string.Format("\t{0}", entry));
                    }

                    Debug.LogWarning(sb.ToString());

                }
            }
        }

        public override string Name {
            get {
                return "Run Build";
            }
        }

        /// <summary>
        /// Wraps every argument in double quotes and joins them with spaces, so ("forward",
        /// "tcp:55000", "tcp:55000") becomes "forward" "tcp:55000" "tcp:55000" and a package path
        /// with spaces stays one argument.
        /// </summary>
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
