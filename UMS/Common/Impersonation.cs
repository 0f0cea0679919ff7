namespace UMS.Common.Impersonation
{
    /// <summary>Logon types of advapi32 LogonUser (LOGON32_LOGON_*).</summary>
    public enum LogonType
    {
        Interactive = 2,
        NewCredentials = 9
    }

    /// <summary>Logon providers of advapi32 LogonUser (LOGON32_PROVIDER_*).</summary>
    public enum LogonProvider
    {
        WinNT50 = 3
    }
}
