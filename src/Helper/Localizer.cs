/*
 * Finds the key in application resources, prefixed with JetDrive. unless it already contains that;
 * a missing or non-string resource returns the key itself.
 */
using System.Windows;

namespace JetDrive.Helper {
    internal static class Localizer {
        public static string Translate(string resource) {
            string addition = "JetDrive.";
            if (resource.Contains("JetDrive."))
                addition = "";
            string b = Application.Current.TryFindResource(addition + resource) as string;

            return b == null ? resource : b;
        }
    }
}
