/*
 * Holds the access token, refresh token and username of a signed-in user.
 */
namespace CyraLia.Web.Authentication
{
    public class AuthenticationModel
    {
        public string Token { get; set; }
        public string RefreshToken { get; set; }
        public string Username { get; set; }
    }
}
