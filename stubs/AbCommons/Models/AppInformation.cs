// Small working replacement for the maker's common library (AbCommons): what a program is called.
namespace AbCommons.Models {
    public class AppInformation {
        public string Name { get; set; }
        public string Version { get; set; }
    }
}
