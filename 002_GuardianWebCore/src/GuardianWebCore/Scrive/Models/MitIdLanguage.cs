/*
 * Language choices Da, En and Kl, numbered 0 to 2 in this order.
 */
namespace GuardianWebCore.Scrive.Models
{
    public enum MitIdLanguage
    {
        Da,
        En,
        Kl
    }
}
