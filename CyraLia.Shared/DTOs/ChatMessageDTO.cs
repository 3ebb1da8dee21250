/*
 * One chat message: a Role naming its sender and its text.
 */
namespace CyraLia.Shared.DTOs
{
    public class ChatMessageDTO
    {
        public string Role { get; set; }
        public string Content { get; set; }
    }
}
