namespace CyraLia.Shared.ViewModel
{
    /// <summary>
    /// What a successful sign-in returns: the user's email with a new token pair and its expiry.
    /// </summary>
    public class AuthenticatedUser
    {
        public string Email { get; set; }
        public string Token { get; set; }
        public string RefreshToken { get; set; }
        public DateTime Expires { get; set; }
    }
}
