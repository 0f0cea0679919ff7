/*
 * Method values used by the Scrive models; auth is the single member.
 */
namespace GuardianWebCore.Scrive.Models
{
    public enum Method
    {
        auth
    }
}
