/*
 * Reads the Lumin application identifier, trims it and lowercases it into the context's package
 * name, warning when the original had uppercase letters. The default placeholder identifier is
 * rejected with an exception.
 */
using System;
using UnityEngine;

namespace UnityEditor.Lumin.PostProcessor.Tasks {
    class VerifyPackageName : BasicTask {
        const string kDefaultAppIdError = @"
Cannot create a package with the default Bundle Identifer.
Please change the Bundle Identifier in Player Settings and try again";

        const string kUppercaseAppIdWarning = @"
Bundle Identifier must be all lowercase. {0}
Please correct the Bundle Identifier in the Player Settings to avoid this warning in the future.";

        public override void Execute(PostProcessorContext ctx) {
            var appId = PlayerSettings.GetApplicationIdentifier(UnityEditor.BuildTargetGroup.Lumin).Trim();
            var lowerAppId = appId.ToLower();

            if (appId != lowerAppId) {
                Debug.LogWarning(
                    string.Format(kUppercaseAppIdWarning.Trim(), appId)
                );
            }

            // The name is set before the default check, and that check uses the lowercased value,
            // so "Com.Company.ProductName" is also rejected, after the uppercase warning.
            ctx.PackageName = lowerAppId;

            if (lowerAppId == "com.company.productname") {
                throw new Exception(kDefaultAppIdError.Trim());
            }
        }

        public override string Name {
            get {
                return "Validating Package Name";
            }
        }
    }
}
