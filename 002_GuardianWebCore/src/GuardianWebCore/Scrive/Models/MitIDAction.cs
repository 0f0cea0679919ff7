/*
 * Action values used by the Scrive models; LogOn is the single member.
 */
namespace GuardianWebCore.Scrive.Models
{
    public enum MitIDAction
    {
        LogOn
    }
}
