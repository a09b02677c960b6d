/*
 * Finds the SDK and stores it in the context, where later tasks read it, and when signing is on
 * picks a certificate: the user's if it is valid, otherwise the SDK's internal one, otherwise the
 * build fails. It then requires this package's package.json under Packages and logs the SDK
 * location.
 */
using System;
using System.IO;

namespace UnityEditor.Lumin.PostProcessor.Tasks {
    class VerifyMLSDKTask : BasicTask {
        const string kMissingPackageException = "Cannot locate the '{0}' package! Has it been installed?";
        const string kSigningErrorMessage = "Package Signing requires a valid certificate.\nPlease set the path to your certificate in\nPlayer Settings -> Lumin OS -> Publishing Settings.\n\n\n";
        const string kPackagePath = "Packages/{0}/package.json";
        const string kUnityXRPackageName = "com.unity.xr.melrenix";

        string resolvedPackagePath {
            // Path.GetFullPath resolves the relative path against the process's current directory.
            get { return Path.GetFullPath(string.Format(kPackagePath, kUnityXRPackageName)); }
        }

        public override void Execute(PostProcessorContext ctx) {
            SDK sdk = SDK.Find();
            ctx.SDK = sdk;
            if (PlayerSettings.Lumin.signPackage) {
                if (BuildHelper.HasValidCertificate()) {
                    ctx.MabuCertificates = PlayerSettings.Lumin.certificatePath;
                }
                else if (sdk.HasInternal) {
                    ctx.MabuCertificates = sdk.Internal.CertPath;
                }
                else {
                    // Reached only when signing is on, the user certificate is not valid and the
                    // SDK has no internal certificate.
                    throw new Exception(kSigningErrorMessage);
                }
            }

            var resolvedPath = resolvedPackagePath;
            if (!File.Exists(resolvedPath))
                throw new Exception(string.Format(kMissingPackageException, kUnityXRPackageName));

            UnityEngine.Debug.Log(string.Format("Lumin SDK Found at {0}", sdk.Path));
        }

        public override string Name {
            get {
                return "Verifing Lumin SDK";
            }
        }
    }
}
