// Small working replacement for the maker's language library (AbLanguage): one language.
namespace AbLanguage {
    public class LanguageMeta {
        public string LanguageName { get; set; }
        public string Version { get; set; }
    }
}
