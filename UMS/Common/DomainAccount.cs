namespace UMS.Common
{
    /// <summary>A service account for an Active Directory domain (DomainAccounts), with the mail account it sends with.</summary>
    public class DomainAccount
    {
        public int ID { get; set; }
        public string Description { get; set; }
        public string Domain { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string DisplayNameOnWeb { get; set; }
        public bool ShowOnWeb { get; set; }
        public MailAccount MailAccount { get; set; }
    }
}
