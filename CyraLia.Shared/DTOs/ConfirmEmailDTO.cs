/*
 * The verification code and user id posted to confirm an email.
 */
namespace CyraLia.Shared.DTOs
{
    public class ConfirmEmailDTO
    {
        public string VerificationCode { get; set; }
        public string UserId { get; set; }
    }
}
