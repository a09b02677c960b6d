/*
 * Collects what goes into a mabu component or package and writes it in mabu's plain text form:
 * "KIND = component" or "KIND = package", then the data files as "source : destination" lines
 * under DATAS and the components used under REFS, a trailing backslash continuing each list.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEditor.Lumin.Packaging
{
    class PackageBuilder
    {
        readonly List<string> m_Datas = new List<string>();
        readonly List<string> m_Refs = new List<string>();

        /// <summary>
        /// The file goes into the dest folder of the package, or with a null dest to its own
        /// relative place.
        /// </summary>
        public void AddToPackage(string file, string dest)
        {
            m_Datas.Add(file + " : " + (dest == null ? file : dest + "/" + Path.GetFileName(file)));
        }

        public void UseComponent(string comp)
        {
            m_Refs.Add(comp);
        }

        public void WriteToFile(string path, bool isPackage)
        {
            var text = new StringBuilder();
            text.AppendLine("KIND = " + (isPackage ? "package" : "component"));
            AppendList(text, "DATAS", m_Datas);
            AppendList(text, "REFS", m_Refs);
            File.WriteAllText(path, text.ToString());
        }

        static void AppendList(StringBuilder text, string key, List<string> items)
        {
            if (items.Count == 0) return;
            text.AppendLine(key + " = \\");
            for (int i = 0; i < items.Count; i++)
                text.AppendLine("    " + items[i] + (i < items.Count - 1 ? " \\" : ""));
        }
    }
}
