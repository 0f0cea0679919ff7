/*
 * Carries one note: its id, an optional message and user, and a date.
 */
namespace GuardianWebCore.Models
{
    public class Comment
    {
        public int Id { get; set; }
        public string? Message { get; set; }
        public string? PapUser { get; set; }
        public DateTime Notedate { get; set; }
    }
}
