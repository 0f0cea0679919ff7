/*
 * Names three login kinds: Forms, MitID and MitIDErhverv, numbered 0 to 2 in this order.
 */
namespace GuardianWebCore.Models
{
    public enum LoginType
    {
        Forms, 
        MitID,
        MitIDErhverv
    }
}
