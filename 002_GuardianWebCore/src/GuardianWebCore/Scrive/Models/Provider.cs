/*
 * Provider values used by the Scrive models; dkMitID is the single member.
 */
namespace GuardianWebCore.Scrive.Models
{
    public enum Provider
    {
        dkMitID
    }
}
