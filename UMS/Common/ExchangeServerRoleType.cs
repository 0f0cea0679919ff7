namespace UMS.Common
{
    /// <summary>Exchange server roles, as the bits of the server object's msExchCurrentServerRoles in Active Directory.</summary>
    public enum ExchangeServerRoleType
    {
        Mailbox = 2,
        ClientAccess = 4,
        UnifiedMessaging = 16,
        HubTransport = 32,
        EdgeTransport = 64
    }
}
