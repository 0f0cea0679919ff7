namespace UMS.Metadata
{
    /// <summary>One metadata value of a user, as the procedure SP_Get_MetaDataNew returns it.</summary>
    public class Metadata
    {
        public string DBField { get; set; }
        public bool FoundInTable { get; set; }
        public string KeyName { get; set; }
        public string ObjectName { get; set; }
        public bool Required { get; set; }
        public bool Upload { get; set; }
        public string StaticTextPost { get; set; }
        public string StaticTextPre { get; set; }
        public string Value { get; set; }
        public string Template { get; set; }
        public int TemplateNumber { get; set; }
    }

    /// <summary>The arguments of SP_Get_MetaDataNew: the program (by number), the user and how values are joined.</summary>
    public class MetadataOptions
    {
        public int MetadataProgram { get; set; }
        public string Username { get; set; }
        public string JoinValues { get; set; }
        public string Separator { get; set; }
        public string SQLSentence { get; set; }
        public int SettingsID { get; set; }
        public bool UseActivityID { get; set; }
    }
}
