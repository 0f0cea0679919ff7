namespace UMS.Common
{
    /// <summary>
    /// The connection and query settings handed, as a JSON file, to the external reader GetLudusData.exe.
    /// </summary>
    public class ConnectionStringBuilder
    {
        public string Host { get; set; }
        public string DatabaseName { get; set; }
        public string UserID { get; set; }
        public string Charset { get; set; }
        public int PrefetchRows { get; set; }
        public int ConnectionTimeout { get; set; }
        public int RetryConnectionTimeout { get; set; }
        public bool WriteBulk { get; set; }
        public string SQLCommand { get; set; }
        public string TableName { get; set; }
        public UMSPrograms UMSProgram { get; set; }
        public Dictionary<string, string> ExtraInfo { get; set; }
        public string AddOnLogLine { get; set; }
    }
}
