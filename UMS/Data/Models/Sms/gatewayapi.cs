namespace UMS.Data.Models.Sms.gatewayapi
{
    /// <summary>An SMS sent to the GatewayAPI (EU) gateway, and its status (recipients' dsnstatus).</summary>
    public class SMS
    {
        public string message { get; set; }
        public string sender { get; set; }
        public string encoding { get; set; }
        public string callback_url { get; set; }
        public Recipient[] recipients { get; set; }
    }

    public class Recipient
    {
        public string msisdn { get; set; }
        public string dsnstatus { get; set; }
        public int? dsnerrorcode { get; set; }
    }

    /// <summary>The gateway's answer to a send: the ids of the sent SMS.</summary>
    public class SMSs
    {
        public long[] ids { get; set; }
    }

    /// <summary>The gateway's error answer.</summary>
    public class Error
    {
        public string code { get; set; }
    }
}
