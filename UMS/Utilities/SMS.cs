namespace Utilities
{
    /// <summary>
    /// A generated SMS text for one user or guardian: the phone number and mail address it goes to and the message.
    /// (Not the sending class UMS.Common.SMS.SMS.)
    /// </summary>
    public class SMS
    {
        public string PhoneNumber { get; set; } = "";
        public string EMail { get; set; } = "";
        public string Domain { get; set; } = "";
        public string Username { get; set; } = "";
        public string Message { get; set; } = "";
        public bool NeverReceiveSMS { get; set; }
    }

    /// <summary>Options for generating SMS texts.</summary>
    public class GenerateSMSOptions
    {
        /// <summary>Texts go to the users' guardians instead of the users.</summary>
        public bool SendToGuardian { get; set; }
        /// <summary>Include users whose start date is still to come.</summary>
        public bool FutureUsers { get; set; }
        /// <summary>SQL appended to the Where clause of the users' query.</summary>
        public string AddOnSQL { get; set; } = "";
        /// <summary>The longest message; longer ones are cut.</summary>
        public int MaxLength { get; set; } = int.MaxValue;
    }
}
