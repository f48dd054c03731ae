using AbApi.Models;
using AbRegistration.Model.Api;

namespace JetDrive.Api {
    /// <summary>
    /// The service request of this program: the default settings and the user.
    /// </summary>
    public class JetDriveRequestSetting : AbApiRequestSettings {
        public User User { get; set; }

        public JetDriveRequestSetting(AbApiRequestSettings defaults, User user) {
            AppName = defaults.AppName;
            AppVersion = defaults.AppVersion;
            Language = defaults.Language;
            LanguageVersions = defaults.LanguageVersions;
            User = user;
        }
    }
}
