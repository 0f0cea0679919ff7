namespace UMS.Common
{
    /// <summary>Options for merge letters (welcome letters).</summary>
    public class MergeLetterOptions
    {
        /// <summary>SQL appended to the Where clause of the users' query.</summary>
        public string AddOnSQL { get; set; } = "";
        public bool IncludePageBreaks { get; set; }
        /// <summary>The web site's bin folder; pictures are in its sibling folder Pictures.</summary>
        public string PrivateBinPath { get; set; } = "";
        public bool ReturnLetterIfUserNotFound { get; set; }
        /// <summary>Pictures as cid: references to mail attachments instead of web addresses.</summary>
        public bool includeImagesInMails { get; set; }
    }
}
