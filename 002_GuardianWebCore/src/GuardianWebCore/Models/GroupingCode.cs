/*
 * Names a grouping code by ID; Name starts as an empty string, not null.
 */
namespace GuardianWebCore.Models
{
    public class GroupingCode
    {
        public int ID { get; set; }
        public string Name { get; set; } = "";
        public bool Automatic { get; set; }
    }
}
