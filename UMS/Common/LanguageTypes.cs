namespace UMS.Common
{
    /// <summary>
    /// Languages, as the databases' LanguageID columns store them. EmtyLanguage (0) means
    /// "not chosen": the admin server's own language is used. The parts name Danish and
    /// English in several ways; each name shares its language's value.
    /// </summary>
    public enum LanguageTypes
    {
        EmtyLanguage = 0,
        DanishLang = 1,
        DA = DanishLang,
        Danish = DanishLang,
        Danish_Denmark = DanishLang,
        EnglishLang = 2,
        English = EnglishLang,
        EnglishDevLang = 3,
        Swedish = 4
    }
}
