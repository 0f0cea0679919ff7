namespace UMS.Common
{
    /// <summary>A mail account (MailAccounts): an SMTP server with its login, or a Microsoft Graph application when UseGraph is set.</summary>
    public class MailAccount
    {
        public int ID { get; set; }
        public string Description { get; set; }
        public string MailAccountFrom { get; set; }
        public string MailAccountTo { get; set; }
        public string MailServer { get; set; }
        public string MailServerUserName { get; set; }
        public string MailServerPassword { get; set; }
        public int PortNumber { get; set; }
        public bool UseSSL { get; set; }
        public bool UseGraph { get; set; }
        public MailProvider MailProvider { get; set; }
    }
}
