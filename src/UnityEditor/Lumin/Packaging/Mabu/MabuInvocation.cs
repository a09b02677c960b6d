/*
 * Runs the SDK's mabu packager on the context's .package file, writing the installable package to
 * the context's install path, signed with the context's certificate where signing is on. Each line
 * that mabu prints is handed to the progress callback, and a failure carries mabu's errors.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEditor.Lumin.PostProcessor;
using UnityEditor.Lumin.Utils;

namespace UnityEditor.Lumin.Packaging.Mabu
{
    class MabuInvocation
    {
        readonly BasicTask m_Task;
        readonly PostProcessorContext m_Context;

        public MabuInvocation(BasicTask task, PostProcessorContext ctx)
        {
            m_Task = task;
            m_Context = ctx;
        }

        public string Run(Action<string> progress)
        {
            var arguments = new List<string> { "-o", m_Context.InstallPackageFile };
            if (!string.IsNullOrEmpty(m_Context.MabuCertificates))
            {
                arguments.Add("-s");
                arguments.Add(m_Context.MabuCertificates);
            }
            arguments.Add(m_Context.PackageFile);

            var cmd = new ProcessStartInfo();
            cmd.CreateNoWindow = true;
            cmd.FileName = m_Context.SDK.Mabu.Path;
            cmd.Arguments = string.Join(" ", arguments.Select(a => string.Format("\"{0}\"", a)));
            return Command.Run(cmd, progress, m_Task.Name + ": mabu failed", true);
        }
    }
}
