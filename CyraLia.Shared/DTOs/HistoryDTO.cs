/*
 * One history entry: a title and when it was created.
 */
namespace CyraLia.Shared.DTOs
{
    public class HistoryDTO
    {
        public string Title { get; set; }
        public DateTime CreatedOn { get; set; }
    }
}
