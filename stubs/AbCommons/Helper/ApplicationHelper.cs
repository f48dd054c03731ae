// Small working replacement for the maker's common library (AbCommons): the program's folders.
using AbCommons.Models;
using System;
using System.IO;

namespace AbCommons.Helper {
    public static class ApplicationHelper {
        /// <summary>
        /// The program's folder in local application data, created when missing.
        /// </summary>
        public static string GetApplicationLocalAppDataPath(AppInformation appInformation) {
            return createFolder(Environment.SpecialFolder.LocalApplicationData, appInformation);
        }

        /// <summary>
        /// The main settings file, in the program's folder in roaming application data (folder
        /// created when missing).
        /// </summary>
        public static string GetApplicationJsonSettingsPath(AppInformation appInformation) {
            return Path.Combine(createFolder(Environment.SpecialFolder.ApplicationData, appInformation), "settings.json");
        }

        private static string createFolder(Environment.SpecialFolder root, AppInformation appInformation) {
            string path = Path.Combine(Environment.GetFolderPath(root), appInformation.Name);
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
