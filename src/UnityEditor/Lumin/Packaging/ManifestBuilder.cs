/*
 * Writes the Lumin manifest.xml that mabu packages: the package name, the lowest platform API
 * level, the privileges and the component that starts the player binary. The manifest is only
 * needed while mabu runs, so CleanupTemporaryManifest removes what was written.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using UnityEditor.Lumin.PostProcessor;

namespace UnityEditor.Lumin.Packaging
{
    static class ManifestBuilder
    {
        static readonly XNamespace kNamespace = "melrenix";

        static string s_ManifestPath;

        public static void WriteManifestToFile(PostProcessorContext ctx, string path)
        {
            var ml = kNamespace;
            var manifest = new XElement("manifest",
                new XAttribute(XNamespace.Xmlns + "ml", ml),
                new XAttribute(ml + "package", ctx.PackageName),
                new XElement("application",
                    new XAttribute(ml + "min_api_level", ctx.PlatformAPILevel),
                    ctx.RequiredPermissions.Select(p => new XElement("uses-privilege", new XAttribute(ml + "name", p))),
                    new XElement("component",
                        new XAttribute(ml + "name", ".fullscreen"),
                        new XAttribute(ml + "binary_name", "bin/Player.elf"),
                        new XAttribute(ml + "type", "Fullscreen"))));
            manifest.Save(path);
            s_ManifestPath = path;
        }

        public static void CleanupTemporaryManifest()
        {
            if (s_ManifestPath != null)
                File.Delete(s_ManifestPath);
            s_ManifestPath = null;
        }
    }
}
