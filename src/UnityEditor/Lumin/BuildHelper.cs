/*
 * Build questions that the tasks share: whether the certificate set in the Lumin player settings
 * is there to sign with, and which folder of the player package holds a variation's player.
 */
using System.IO;

namespace UnityEditor.Lumin
{
    static class BuildHelper
    {
        public static bool HasValidCertificate()
        {
            var path = PlayerSettings.Lumin.certificatePath;
            return !string.IsNullOrEmpty(path) && File.Exists(path);
        }

        public static string GetVariationDirFor(LuminBuildVariation variation)
        {
            return Path.Combine("Variations", variation.ToString());
        }
    }
}
