/*
 * Copies the player binary for the chosen build variation into the staging area, then either moves
 * the staged Data folder into a local builds folder or packages the staged files. Packaging runs
 * in stages: matching files go into an "assets.comp" component, that component is wrapped into a
 * ".package" file, a manifest is written, and the mabu tool is run with the context. Execute
 * stores the player package, SDK and staging area in fields that the filter and path helpers read,
 * so those helpers work only after Execute has set them.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEditor;
using UnityEditor.Lumin;
using UnityEditor.Lumin.Packaging;
using UnityEditor.Lumin.Utils;
using UnityEngine;

namespace UnityEditor.Lumin.PostProcessor.Tasks {
    class PackageBuildTask : BasicTask {
        const string kMabuPrologue = @"
MelreNix's mabu tool reported the following warnings during packaging:";

        SDK _SDK = null;
        string _StagingArea = "";
        string _PlayerPackage = "";

        public override void Execute(PostProcessorContext ctx) {
            _PlayerPackage = ctx.PlayerPackage;
            _SDK = ctx.SDK;
            _StagingArea = ctx.StagingArea;
            var mabuStaging = ctx.MabuStaging;
            var projectRoot = ctx.FullyQualifiedProjectRoot;

            EmitProgressUpdate("Packaging Build", 0);

            var playerBinaryPath = GetPlayerBinaryFor(UserBuildSettings.buildVariation);
            var destPlayerPath = PathHelper.Combine(_StagingArea, System.IO.Path.GetFileName(playerBinaryPath));
            // The binary is copied in both branches, though the builds-folder branch then moves
            // only the Data folder.
            CopyAndMakeWritable(playerBinaryPath, destPlayerPath);

            if (ctx.InstallInBuildsFolder) {
                CopyDataToBuildsFolder(_StagingArea);
            } else {
                var packageBuilder = new PackageBuilder();

                // Both the filter list and the file list are lazy, so each file is added as soon
                // as it is found; if the C++ runtime lookup in the last filter fails, files from
                // the earlier filters are already added when the exception is thrown.
                foreach (var file in GetPackageFileList(GetPackageFilters())) {
                    var name = System.IO.Path.GetFileName(file);
                    EmitProgressUpdate(String.Format("Packaging {0}", name), 0);
                    // Files with a binary extension go under "bin" in the package, the rest at
                    // their default place.
                    packageBuilder.AddToPackage(file, IsBinaryFile(file) ? "bin" : null);
                }

                ctx.CompFile = PathHelper.Combine(projectRoot, _StagingArea, "assets");
                ctx.CompFilePath = PathHelper.Combine(projectRoot, _StagingArea, "assets.comp");
                packageBuilder.WriteToFile(ctx.CompFilePath, false);

                var pkgBuilder = new PackageBuilder();
                pkgBuilder.UseComponent(ctx.CompFile);
                // CompFile, CompFilePath and PackageFile are all set on the context before the
                // mabu invocation is built from that same context.
                ctx.PackageFile = PathHelper.Combine(projectRoot, mabuStaging, ctx.PackageName + ".package");
                pkgBuilder.WriteToFile(ctx.PackageFile, true);
                ManifestBuilder.WriteManifestToFile(ctx, PathHelper.Combine(projectRoot, _StagingArea, "manifest.xml"));

                var mabuInvoke = new Packaging.Mabu.MabuInvocation(this, ctx);

                // The progress callback ignores its argument and reports a fixed "Packaging"
                // message at zero progress.
                var mabuOutput = mabuInvoke.Run((p) => EmitProgressUpdate("Packaging", 0));

                WriteMabuOutput(PathHelper.Combine(projectRoot, _StagingArea, "mabuoutput.txt"), mabuOutput);

                ManifestBuilder.CleanupTemporaryManifest();
            }
        }

        /// <summary>
        /// Clears only the read-only bit on the copy so it can be written to; for example
        /// ReadOnly|Archive becomes Archive, and a file that is not read-only is left untouched.
        /// </summary>
        private void CopyAndMakeWritable(string src, string dest) {
            FileUtil.CopyFileOrDirectory(src, dest);
            var attributes = System.IO.File.GetAttributes(dest);
            if ((attributes & System.IO.FileAttributes.ReadOnly) == System.IO.FileAttributes.ReadOnly) {
                attributes &= ~System.IO.FileAttributes.ReadOnly;
                System.IO.File.SetAttributes(dest, attributes);
            }
        }

        private string GetPlayerBinaryFor(LuminBuildVariation variation) {
            return PathHelper.Combine(_PlayerPackage, BuildHelper.GetVariationDirFor(variation), "Player.elf");
        }

        private string[] GetBinaryExtensions() {
            return new string[] { ".elf", ".so", ".sym", ".dll"};
        }

        /// <summary>
        /// The extension is lowercased first, so "lib.SO" counts as binary through ".so", while a
        /// file with no extension never does.
        /// </summary>
        private bool IsBinaryFile(string path) {
            var ext = System.IO.Path.GetExtension(path).ToLower();
            return Array.Exists(GetBinaryExtensions(), s => s == ext);
        }

        public override string Name {
            get {
                return "Package Build";
            }
        }

        /// <summary>
        /// Deletes any existing Media folder under build/Lumin in the base developer folder,
        /// recreates it, and moves the staged Data folder into it, leaving no Data folder in the
        /// staging area.
        /// </summary>
        void CopyDataToBuildsFolder(string stagingArea) {
            var developerFolder = Unsupported.GetBaseUnityDeveloperFolder();
            var buildFolder = System.IO.Path.Combine(developerFolder, "build");
            var luminFolder = System.IO.Path.Combine(buildFolder, "Lumin");
            EmitProgressUpdate("Move build assets to Builds folder", 0);
            var mediaFolder = System.IO.Path.Combine(luminFolder, "Media");
            FileUtil.DeleteFileOrDirectory(mediaFolder);
            System.IO.Directory.CreateDirectory(mediaFolder);
            FileUtil.MoveFileOrDirectory(stagingArea + "/Data", mediaFolder + "/Data");
        }

        /// <summary>
        /// Writes every trimmed line to the file and collects lines that start with the warning
        /// prefix, with the prefix removed; "  mabu: warning: missing icon" is logged as "-
        /// missing icon", keeping the space after the colon. With no such lines nothing is logged.
        /// </summary>
        void WriteMabuOutput(string path, string output) {

            var warnings = new List<String>();

            using (var s = System.IO.File.OpenWrite(path))
            using (var w = new System.IO.StreamWriter(s)) {
                foreach (var line in output.Split(new string[] { Environment.NewLine }, StringSplitOptions.None)) {
                    var l = line.Trim();
                    if (l.StartsWith("mabu: warning:")) warnings.Add(l.Replace("mabu: warning:", ""));
                    w.WriteLine(l);
                }
            }

            if (warnings.Count > 0) {
                var msg = new StringBuilder();
                msg.AppendLine(kMabuPrologue.Trim());
                msg.AppendLine();
                foreach (var w in warnings) msg.AppendLine("- " + w);
                Debug.LogWarning(msg.ToString());
            }
        }

        /// <summary>
        /// The staging root contributes only Player.elf; separate entries name the metadata file
        /// and the IL2CPP native library, and the other folders take every file, the entries
        /// differing in their third argument.
        /// </summary>
        IEnumerable<PackageFilter> GetPackageFilters() {
            yield return new PackageFilter(_StagingArea, "Player.elf", false);
            yield return new PackageFilter(System.IO.Path.Combine(_StagingArea, "Data"), "*", false);
            yield return new PackageFilter(PathHelper.Combine(_StagingArea, "Data", "Managed", "Metadata"), "global-metadata.dat", false);
            yield return new PackageFilter(PathHelper.Combine(_StagingArea, "Data", "Native"), "libil2cpp.so", false);
            yield return new PackageFilter(PathHelper.Combine(_StagingArea, "Data", "Plugins"), "*", true);
            yield return new PackageFilter(PathHelper.Combine(_StagingArea, "Data", "Resources"), "*", true);
            yield return new PackageFilter(PathHelper.Combine(_StagingArea, "Data", "StreamingAssets"), "*", true);
            yield return new PackageFilter(PathHelper.Combine(_StagingArea, "Data", "UnitySubsystems"), "*", true);
            yield return new PackageFilter(PathHelper.Combine(_StagingArea, "Icon"), "*", true);

            // The C++ runtime may be found as a static or a shared library; its directory and file
            // name form the last filter, and a null path stops the build.
            var runtimeLibPath = _SDK.Toolchain.GetPathForLibrary("c++_shared", SDK.BinaryType.StaticLibrary | SDK.BinaryType.SharedLibrary);
            if (runtimeLibPath == null) throw new Exception("Unable to locate c++ runtime in Lumin SDK!");
            yield return new PackageFilter(System.IO.Path.GetDirectoryName(runtimeLibPath), System.IO.Path.GetFileName(runtimeLibPath), false);
        }

        IEnumerable<string> GetPackageFileList(IEnumerable<PackageFilter> filters) {
            foreach (var entry in filters) {
                var dir = new System.IO.DirectoryInfo(entry.Directory);
                // Missing directories are skipped rather than treated as errors, so a build with
                // no StreamingAssets or Plugins folder still packages.
                if (!dir.Exists) continue;

                foreach (var file in dir.GetFiles(entry.FilePattern, entry.SearchOption)) {
                    // Each match's full path is passed with the staging area to TrimPathPrefix,
                    // and that result is what gets added to the package.
                    yield return PathHelper.TrimPathPrefix(file.FullName, _StagingArea);
                }
            }
        }
    }
}
