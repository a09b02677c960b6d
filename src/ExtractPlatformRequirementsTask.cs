/*
 * Works out the minimum platform API level and the permission list for the build, and stores both
 * on the context. Execute first scans the managed assemblies in the staging area for type
 * references and reads the type names listed in TypesInScenes.xml. Together these decide whether a
 * type counts as used. It then walks every type in the loaded assemblies, keeps the used ones that
 * carry level or privilege attributes, and reduces them to the highest level and a deduplicated
 * permission list.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Reflection;
using System.Collections.Generic;
using UnityEngine.Lumin;
using IO = System.IO;
using Path = System.IO.Path;

namespace UnityEditor.Lumin.PostProcessor.Tasks
{
    class ExtractPlatformRequirementsTask : BasicTask
    {
        struct PlatformReference
        {
            public string Name { get; set; }
            public uint Level { get; set; }
        }

        struct PrivilegeReference
        {
            public string Name { get; set; }
            public string[] Privileges {get; set;}
        }

        public readonly string[] kDefaultPermissions = { "LowLatencyLightwear" };

        readonly List<PlatformReference> m_PlatformAttributes = new List<PlatformReference>();

        readonly List<PrivilegeReference> m_PrivilegeAttributes = new List<PrivilegeReference>();

        readonly AssemblyReferenceChecker m_Checker = new AssemblyReferenceChecker();

        readonly List<string> m_TypesInScenes = new List<string>();

        public override void Execute(PostProcessorContext ctx)
        {
            // Both the reference scan and the scene type list must be filled before discovery,
            // because ShouldIncludeType checks each type against them.
            m_Checker.CollectReferences(ctx.StagingAreaDataManaged, true, 0f, true);
            m_TypesInScenes.AddRange(GetTypesInScenes(Path.Combine(ctx.StagingAreaDataManaged, "TypesInScenes.xml")));

            DiscoverPlatformMappings();
            DiscoverPrivilegeMappings();

            // When no used type carries a level attribute, the level falls back to 2.
            if (m_PlatformAttributes.Count < 1)
            {
                ctx.PlatformAPILevel = 2;
            }
            else
            {
                // The highest level wins, so used types marked 3 and 5 give a level of 5.
                ctx.PlatformAPILevel = m_PlatformAttributes.Select(a => a.Level).Max();
            }

            // The clone keeps the context from holding the same array object as the default field
            // when no privileges are found.
            var permissions = kDefaultPermissions.Clone() as string[];
            // When no used type carries a privilege attribute and no engine type implies one, the
            // context gets only the defaults.
            if (m_PrivilegeAttributes.Count > 0 || PrivilegesForEngineTypes(m_Checker).Any())
            {
                permissions = permissions.Concat(m_PrivilegeAttributes.SelectMany(a => a.Privileges))
                    .Concat(PrivilegesForEngineTypes(m_Checker))
                    .Distinct().ToArray();

            }
            ctx.RequiredPermissions = permissions;
        }

        public override string Name
        {
            get { return "Updating Lumin Manifest"; }
        }

        static IEnumerable<Type> GetAllTypes()
        {
            return AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes());
        }

        IEnumerable<T> GetAllAttributesOfType<T>() where T: Attribute
        {
            return GetAllTypes().SelectMany(t => Attribute.GetCustomAttributes(t)).Where(a => a is T).Select(a => a as T);
        }

        bool ShouldIncludeType(string name)
        {
            // The scene match is a plain prefix test, so "A.Foo" also matches a scene entry
            // "A.FooBar".
            return m_Checker.HasReferenceToType(name) || m_TypesInScenes.Any(s => s.StartsWith(name));
        }

        void DiscoverPlatformMappings()
        {
            var platformLevels = GetTypesWithAttributes<UsesLuminPlatformLevelAttribute>();
            foreach (var p in platformLevels)
            {
                var name = p.Key.FullName;
                // A type with several level attributes contributes only its first one.
                var level = p.Value.Select(a => a.platformLevel).First();
                if (ShouldIncludeType(name))
                {
                    m_PlatformAttributes.Add(new PlatformReference() { Name = name, Level = level });
                }
            }
        }

        void DiscoverPrivilegeMappings()
        {
            var privilegeTypes = GetTypesWithAttributes<UsesLuminPrivilegeAttribute>();
            foreach (var p in privilegeTypes)
            {
                var name = p.Key.FullName;
                var privileges = p.Value.Select(a => a.privilege).ToArray();
                if (ShouldIncludeType(name))
                {
                    m_PrivilegeAttributes.Add(new PrivilegeReference() { Name = name, Privileges = privileges });
                }
            }
        }

        IEnumerable<KeyValuePair<Type, List<T> >> GetTypesWithAttributes<T>() where T : Attribute
        {
            foreach (var t in GetAllTypes())
            {
                // The `as T` cast yields null for attributes of other kinds, and the null filter
                // drops them, so only types with at least one T are yielded.
                var attributes = Attribute.GetCustomAttributes(t).Select(a => a as T).Where(a => a != null).ToList();
                if (attributes.Count > 0)
                {
                    yield return new KeyValuePair<Type, List<T> >(t, attributes);
                }
            }
        }

        /// <summary>
        /// Adds privileges implied by engine types the app references, even if those types carry no
        /// privilege attribute.
        /// </summary>
        IEnumerable<string> PrivilegesForEngineTypes(AssemblyReferenceChecker checker)
        {
            if (checker.HasReferenceToType("UnityEngine.Microphone"))
            {
                yield return "AudioCaptureMic";
            }

            if (checker.HasReferenceToType("UnityEngine.Networking.UnityWebRequest"))
            {
                yield return "Internet";
            }
        }

        IEnumerable<string> GetTypesInScenes(string path)
        {
            // The document is loaded only when the sequence is enumerated, which happens during
            // AddRange in Execute.
            var scenes = XDocument.Load(path);
            foreach (var t in scenes.Descendants("type"))
            {
                yield return (string)t.Attribute("fullname");
            }
        }
    }
}
