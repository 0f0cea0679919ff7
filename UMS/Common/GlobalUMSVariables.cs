namespace UMS.Common
{
    public static class GlobalUMSVariables
    {
        /// <summary>
        /// The interface language of a stored language: English for the English ones, Danish for
        /// the rest (also for a language that is not chosen).
        /// </summary>
        public static LanguageCodes Convert_LanguageTypes_To_LanguageCodes(LanguageTypes languageType)
        {
            switch (languageType)
            {
                case LanguageTypes.EnglishLang:
                case LanguageTypes.EnglishDevLang:
                    return LanguageCodes.English;
                default:
                    return LanguageCodes.Danish;
            }
        }
    }
}
