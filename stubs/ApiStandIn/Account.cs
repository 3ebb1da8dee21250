// Part of the stand-in for the backend API (see Program.cs): an account kept in memory.
using CyraLia.Shared.DTOs;

namespace ApiStandIn
{
    public class Account
    {
        public string Id { get; } = Guid.NewGuid().ToString("N");
        public string Email { get; init; }
        public string Password { get; init; }
        public bool Confirmed { get; set; }
        public string VerificationCode { get; set; }
        public string Token { get; set; }
        public DateTime TokenExpires { get; set; }
        public string RefreshToken { get; set; }
        public List<HistoryDTO> History { get; } = [];
    }
}
