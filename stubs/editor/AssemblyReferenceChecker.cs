/*
 * Stands in for the game engine's editor: its assembly reference checker, which reads the type
 * references of every assembly in a folder with System.Reflection.Metadata.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;

namespace UnityEditor
{
    public class AssemblyReferenceChecker
    {
        readonly HashSet<string> m_ReferencedTypes = new HashSet<string>();

        public void CollectReferences(string path, bool collectMethods, float progressValue, bool ignoreSystemDlls)
        {
            foreach (var assembly in Directory.GetFiles(path, "*.dll"))
            {
                var name = Path.GetFileName(assembly);
                if (ignoreSystemDlls && (name.StartsWith("System") || name == "mscorlib.dll" || name == "netstandard.dll"))
                    continue;
                using (var pe = new PEReader(File.OpenRead(assembly)))
                {
                    var md = pe.GetMetadataReader();
                    foreach (var handle in md.TypeReferences)
                    {
                        var type = md.GetTypeReference(handle);
                        var ns = md.GetString(type.Namespace);
                        m_ReferencedTypes.Add(ns.Length > 0 ? ns + "." + md.GetString(type.Name) : md.GetString(type.Name));
                    }
                }
            }
        }

        public bool HasReferenceToType(string typeName)
        {
            return m_ReferencedTypes.Contains(typeName);
        }
    }
}
