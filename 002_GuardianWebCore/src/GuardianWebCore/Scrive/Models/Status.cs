/*
 * States New, Started, Failed and Complete; declaration order gives them values 0 to 3.
 */
namespace GuardianWebCore.Scrive.Models
{
    public enum Status
    {
        New,
        Started,
        Failed,
        Complete
    }
}
