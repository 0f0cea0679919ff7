namespace UMS.Common
{
    /// <summary>The kind of mail server a mail account uses (MailAccounts.MailProvider).</summary>
    public enum MailProvider
    {
        SMTP = 0,
        Office365 = 1
    }
}
