namespace UMS.Data.Models
{
    /// <summary>The forms of Oracle connection string.</summary>
    public enum ConnectionType
    {
        Oracle_Standard,
        Oracle_EZConnect,
        Oracle_SIS,
        Oracle_STADS
    }
}
