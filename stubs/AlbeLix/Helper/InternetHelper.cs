// Small working replacement for the maker's helper library (AlbeLix): opens web addresses.
using AbLog;
using System;
using System.Diagnostics;

namespace AlbeLix.Helper {
    public static class InternetHelper {
        /// <summary>
        /// Opens the address in the default browser. A failure is logged.
        /// </summary>
        public static void OpenUrl(string url) {
            try {
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            } catch (Exception e) {
                Log.Error("Could not open " + url + ":", e);
            }
        }
    }
}
