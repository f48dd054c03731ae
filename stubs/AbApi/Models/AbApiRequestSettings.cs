// Plain stand-in for the maker's web service client (AbApi): what a request would carry.
using System.Collections.Generic;

namespace AbApi.Models {
    public class AbApiRequestSettings {
        public string AppName { get; set; }
        public string AppVersion { get; set; }
        public string Language { get; set; }
        public Dictionary<string, string> LanguageVersions { get; set; }
    }
}
