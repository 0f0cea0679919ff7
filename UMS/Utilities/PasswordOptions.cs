namespace UMS.Utilities
{
    /// <summary>
    /// Rules for a generated password: its length range, how many characters of each kind it must hold, and the
    /// characters of each kind. A kind's characters left empty keep their defaults.
    /// </summary>
    public class PasswordOptions
    {
        private string lowercase = "abcdefghijkmnopqrstuvwxyz";
        private string uppercase = "ABCDEFGHJKLMNPQRSTUVWXYZ";
        private string digit = "23456789";
        private string nonAlphanumeric = "!#%&*+-?";

        public int MinimumLength { get; set; } = 8;
        public int MaximumLength { get; set; } = 8;
        public int RequireUppercaseCount { get; set; }
        public int RequireLowercaseCount { get; set; }
        public int RequireDigitCount { get; set; }
        public int RequireNonAlphanumericCount { get; set; }

        public string Lowercase { get => lowercase; set => lowercase = string.IsNullOrEmpty(value) ? lowercase : value; }
        public string Uppercase { get => uppercase; set => uppercase = string.IsNullOrEmpty(value) ? uppercase : value; }
        public string Digit { get => digit; set => digit = string.IsNullOrEmpty(value) ? digit : value; }
        public string NonAlphanumeric { get => nonAlphanumeric; set => nonAlphanumeric = string.IsNullOrEmpty(value) ? nonAlphanumeric : value; }

        /// <summary>The characters a position without a required kind is drawn from: those of every kind.</summary>
        public string allChars => Lowercase + Uppercase + Digit + NonAlphanumeric;
    }
}
