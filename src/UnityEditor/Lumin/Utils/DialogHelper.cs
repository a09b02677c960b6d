/*
 * Asks the user through the editor's dialog; without showCancel only the ok button is shown and
 * the answer is true.
 */
namespace UnityEditor.Lumin.Utils
{
    static class DialogHelper
    {
        public static bool Prompt(string title, string message, string ok, string cancel, bool showCancel = true)
        {
            return EditorUtility.DisplayDialog(title, message, ok, showCancel ? cancel : "");
        }
    }
}
