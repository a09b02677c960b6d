/*
 * The values that the tasks share during one build: what the start fills in from the editor's
 * build arguments, and what each task works out for the tasks after it.
 */
using UnityEditor.Build.Reporting;

namespace UnityEditor.Lumin.PostProcessor
{
    class PostProcessorContext
    {
        public string PackageName { get; set; }
        public SDK SDK { get; set; }
        public string MabuCertificates { get; set; }

        public bool AutoRunPlayer { get; set; }
        public bool ConnectWithProfiler { get; set; }
        public bool InstallInBuildsFolder { get; set; }

        public string StagingArea { get; set; }
        public string StagingAreaData { get; set; }
        public string StagingAreaDataManaged { get; set; }
        public string MabuStaging { get; set; }
        public string FullyQualifiedProjectRoot { get; set; }
        public string PlayerPackage { get; set; }

        public BuildTarget BuildTarget { get; set; }
        public BuildReport BuildReport { get; set; }
        public RuntimeClassRegistry UsedClassRegistry { get; set; }

        public uint PlatformAPILevel { get; set; }
        public string[] RequiredPermissions { get; set; }

        public string CompFile { get; set; }
        public string CompFilePath { get; set; }
        public string PackageFile { get; set; }
        public string InstallPackageFile { get; set; }
    }
}
