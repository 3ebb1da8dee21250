/*
 * The email and password a user signs in with.
 */
namespace CyraLia.Shared.ViewModel
{
    public class SignInViewModel
    {
        public string Email { get; set; }
        public string Password { get; set; }
    }
}
