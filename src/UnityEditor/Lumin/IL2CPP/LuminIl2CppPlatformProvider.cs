/*
 * What the editor's IL2CPP step reads of the Lumin platform: the build target, the report, and the
 * name of the native library that the player loads from Data/Native. The player package is not
 * read: the editor's IL2CPP step builds no native code against it here.
 */
using UnityEditor.Build.Reporting;
using UnityEditorInternal;

namespace UnityEditor.Lumin.IL2CPP
{
    class LuminIl2CppPlatformProvider : IIl2CppPlatformProvider
    {
        public BuildTarget target { get; private set; }
        public BuildReport buildReport { get; private set; }

        public string nativeLibraryFileName
        {
            get { return "libil2cpp.so"; }
        }

        public LuminIl2CppPlatformProvider(BuildTarget target, string playerPackage, BuildReport buildReport)
        {
            this.target = target;
            this.buildReport = buildReport;
        }
    }
}
