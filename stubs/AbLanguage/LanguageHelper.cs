// Small working replacement for the maker's language library (AbLanguage): the UI language.
using System.Collections.Generic;
using System.Globalization;

namespace AbLanguage {
    /// <summary>
    /// The language is the user's UI culture, the only one there is.
    /// </summary>
    public class LanguageHelper {
        public static readonly LanguageHelper Instance = new LanguageHelper();

        public LanguageMeta SelectedLanguage { get; private set; }
        public List<LanguageMeta> Languages { get; private set; }

        private LanguageHelper() {
            SelectedLanguage = new LanguageMeta { LanguageName = CultureInfo.CurrentUICulture.Name, Version = "1.0" };
            Languages = new List<LanguageMeta> { SelectedLanguage };
        }
    }
}
