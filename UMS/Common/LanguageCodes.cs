namespace UMS.Common
{
    /// <summary>The languages a user interface text or a sign-in page can be shown in.</summary>
    public enum LanguageCodes
    {
        Danish,
        English,
        Greenlandic
    }
}
