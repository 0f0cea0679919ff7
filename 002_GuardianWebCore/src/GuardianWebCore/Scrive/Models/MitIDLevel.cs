namespace GuardianWebCore.Scrive.Models
{
    /// <summary>
    /// Which level of assurance the MitIDSession should obtain
    /// </summary>
    public enum MitIDLevel
    {
        Low,
        Substantial,
        High
    }
}
