namespace UMS.Data.Models
{
    /// <summary>The system a password change comes from, which SPSavePasswordChange then leaves out; None leaves out none.</summary>
    public enum PasswordSystemsName
    {
        None
    }
}
