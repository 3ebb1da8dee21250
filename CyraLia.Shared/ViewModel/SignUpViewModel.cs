/*
 * The email and password for creating a new account.
 */
namespace CyraLia.Shared.ViewModel
{
    public class SignUpViewModel
    {
        public string Email { get; set; }
        public string Password { get; set; }
    }
}
