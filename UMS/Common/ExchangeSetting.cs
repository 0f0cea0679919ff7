namespace UMS.Common
{
    /// <summary>The mail system a template creates mailboxes in: Office 365 or an on-premises Exchange version.</summary>
    public enum ExchangeSetting
    {
        Microsoft_Office_365,
        Office365,
        Exchange2010,
        Exchange2010_External_Mail,
        Exchange2010_Private_Mail,
        Exchange2010_Remote_Mailbox,
        Exchange2013,
        Exchange2013_External_Mail,
        Exchange2013_Private_Mail,
        Exchange2013_Remote_Mailbox,
        Exchange2016,
        Exchange2016_External_Mail,
        Exchange2016_Private_Mail,
        Exchange2016_Remote_Mailbox,
        Exchange2019,
        Exchange2019_External_Mail,
        Exchange2019_Private_Mail,
        Exchange2019_Remote_Mailbox
    }
}
