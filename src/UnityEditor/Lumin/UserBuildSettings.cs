/*
 * The user's Lumin build settings: which player variation is packaged, and how the package is
 * launched on the device.
 */
namespace UnityEditor.Lumin
{
    public enum LuminBuildVariation
    {
        Development,
        Release
    }

    public static class UserBuildSettings
    {
        public static LuminBuildVariation buildVariation { get; set; }
        public static bool isPackageDebuggable { get; set; }
        public static bool launchWithDebugger { get; set; }
        public static int debugPort { get; set; }
    }
}
