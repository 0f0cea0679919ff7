namespace UMS.Data.Models.Sms.Sinch
{
    /// <summary>A batch sent to the Sinch (US) gateway, and its answer (id).</summary>
    public class SMS
    {
        public string id { get; set; }
        public string from { get; set; }
        public string[] to { get; set; }
        public string body { get; set; }
        public string delivery_report { get; set; }
        public string callback_url { get; set; }
    }

    /// <summary>The delivery report of a batch.</summary>
    public class SMSReport
    {
        public Status[] statuses { get; set; }
    }

    public class Status
    {
        public string status { get; set; }
    }
}
