/*
 * Stands in for the game engine's editor: its IL2CPP step. No native code is built; RunIl2Cpp
 * reads the staged assemblies and writes its output in one fixed layout: the player's native
 * library in <data>/Native, and the metadata, embedded resource names and symbol map in the
 * staging area's Native folder, from which the Copy methods take them.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;
using UnityEditor;
using UnityEditor.Build.Reporting;

namespace UnityEditorInternal
{
    /// <summary>What RunIl2Cpp reads of the platform it converts for.</summary>
    public interface IIl2CppPlatformProvider
    {
        BuildTarget target { get; }
        string nativeLibraryFileName { get; }
        BuildReport buildReport { get; }
    }

    public static class IL2CPPUtils
    {
        static string NativeArea(string stagingAreaData)
        {
            return Path.Combine(Path.GetDirectoryName(Path.GetFullPath(stagingAreaData)), "Native");
        }

        public static void RunIl2Cpp(string stagingAreaData, IIl2CppPlatformProvider platformProvider, Action<string> modifyOutputBeforeCompile, RuntimeClassRegistry usedClasses)
        {
            var nativeArea = NativeArea(stagingAreaData);
            Directory.CreateDirectory(Path.Combine(nativeArea, "Metadata"));
            Directory.CreateDirectory(Path.Combine(nativeArea, "Resources"));
            Directory.CreateDirectory(Path.Combine(stagingAreaData, "Native"));

            var assemblies = Directory.GetFiles(Path.Combine(stagingAreaData, "Managed"), "*.dll").OrderBy(f => f).ToArray();
            foreach (var assembly in assemblies)
            {
                using (var pe = new PEReader(File.OpenRead(assembly)))
                {
                    var md = pe.GetMetadataReader();
                    var resources = md.ManifestResources.Select(h => md.GetString(md.GetManifestResource(h).Name)).ToArray();
                    if (resources.Length > 0)
                        File.WriteAllLines(Path.Combine(nativeArea, "Resources", Path.GetFileNameWithoutExtension(assembly) + "-resources.dat"), resources);
                }
            }

            var converted = assemblies.Select(Path.GetFileName).ToArray();
            File.WriteAllLines(Path.Combine(nativeArea, "Metadata", "global-metadata.dat"), converted);
            File.WriteAllLines(Path.Combine(nativeArea, "SymbolMap"), converted);
            File.WriteAllLines(Path.Combine(stagingAreaData, "Native", platformProvider.nativeLibraryFileName), converted);
        }

        public static void CopyEmbeddedResourceFiles(string stagingAreaData, string destinationFolder)
        {
            FileUtil.CopyFileOrDirectory(Path.Combine(NativeArea(stagingAreaData), "Resources"), destinationFolder);
        }

        public static void CopyMetadataFiles(string stagingAreaData, string destinationFolder)
        {
            FileUtil.CopyFileOrDirectory(Path.Combine(NativeArea(stagingAreaData), "Metadata"), destinationFolder);
        }

        public static void CopySymmapFile(string nativeArea, string destinationFolder)
        {
            FileUtil.CopyFileOrDirectory(Path.Combine(nativeArea, "SymbolMap"), Path.Combine(destinationFolder, "SymbolMap"));
        }
    }
}
