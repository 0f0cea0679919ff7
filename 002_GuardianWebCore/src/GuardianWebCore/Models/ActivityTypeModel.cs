/*
 * Holds one optional activity type string, which may be null.
 */
namespace GuardianWebCore.Models
{
    public class ActivityTypeModel
    {
        public string? ActivityType { get; set; }
    }
}
