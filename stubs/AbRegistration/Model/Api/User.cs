// Plain stand-in for the maker's sign-in service (AbRegistration): a user.
namespace AbRegistration.Model.Api {
    public class User {
        public bool IsRegistered { get; set; }
    }
}
