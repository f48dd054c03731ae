// Plain stand-in for the maker's sign-in service (AbRegistration): nobody is ever registered.
namespace AbRegistration.Model.Api {
    public static class RegistrationApi {
        public static User GetUser() {
            return new User { IsRegistered = false };
        }
    }
}
