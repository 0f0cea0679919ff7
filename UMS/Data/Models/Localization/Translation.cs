namespace UMS.Data.Models.Localization
{
    /// <summary>A set of texts in one culture (e.g. "da-DK") that override the built-in texts by key.</summary>
    public class Translation
    {
        public string Culture { get; set; }
        public IDictionary<string, string> Entries { get; set; } = new Dictionary<string, string>();
    }
}
