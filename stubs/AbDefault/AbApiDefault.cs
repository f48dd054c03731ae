// Plain stand-in for the maker's defaults of its web service client (AbDefault).
using AbApi.Models;
using AbCommons.Models;
using System;
using System.Collections.Generic;

namespace AbDefault {
    public static class AbApiDefault {
        public static AbApiRequestSettings DefaultRequestSettings(AppInformation appInformation, string language, Dictionary<string, string> languageVersions) {
            return new AbApiRequestSettings {
                AppName = appInformation.Name,
                AppVersion = appInformation.Version,
                Language = language,
                LanguageVersions = languageVersions
            };
        }

        /// <summary>
        /// No handlers: the stand-in service never sends a message to handle.
        /// </summary>
        public static List<Action<string>> GetDefaultAbApiEventHandlers() {
            return new List<Action<string>>();
        }
    }
}
