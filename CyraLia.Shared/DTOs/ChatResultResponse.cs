/*
 * The chat reply from the API, carried as one text.
 */
namespace CyraLia.Shared.DTOs
{
    public class ChatResultResponse
    {
        public string Content { get; set; }
    }
}
