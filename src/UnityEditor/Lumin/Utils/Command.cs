/*
 * Runs an SDK tool and waits for it: its standard output is returned, each line also handed to the
 * optional handler as it comes, and a non-zero exit throws CommandInvokationFailure with both of
 * its outputs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace UnityEditor.Lumin.Utils
{
    class CommandInvokationFailure : Exception
    {
        public string Command { get; private set; }
        public string Args { get; private set; }
        public string[] StdOut { get; private set; }
        public string[] StdErr { get; private set; }

        public CommandInvokationFailure(string message, string command, string args, string[] stdOut, string[] stdErr)
            : base(message)
        {
            Command = command;
            Args = args;
            StdOut = stdOut;
            StdErr = stdErr;
        }
    }

    static class Command
    {
        /// <summary>
        /// With appendToolErrors the failure's message is followed by the tool's own error output,
        /// so that a caller with no message of its own passes "" and gets the tool's.
        /// </summary>
        public static string Run(ProcessStartInfo psi, Action<string> outputHandler, string errorMsg, bool appendToolErrors = false)
        {
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            psi.RedirectStandardError = true;
            var stdOut = new List<string>();
            var stdErr = new List<string>();
            using (var process = new Process { StartInfo = psi })
            {
                process.OutputDataReceived += (s, e) =>
                {
                    if (e.Data == null) return;
                    stdOut.Add(e.Data);
                    outputHandler?.Invoke(e.Data);
                };
                process.ErrorDataReceived += (s, e) =>
                {
                    if (e.Data != null) stdErr.Add(e.Data);
                };
                process.Start();
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                process.WaitForExit();

                if (process.ExitCode != 0)
                {
                    var message = appendToolErrors ? string.Join(Environment.NewLine, new[] { errorMsg }.Concat(stdErr)).Trim() : errorMsg;
                    throw new CommandInvokationFailure(message, psi.FileName, psi.Arguments, stdOut.ToArray(), stdErr.ToArray());
                }
            }
            return string.Join(Environment.NewLine, stdOut);
        }
    }
}
