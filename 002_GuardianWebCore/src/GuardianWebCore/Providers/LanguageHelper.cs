/*
 * Gathers localization helpers for the web app: Danish labels for report-interval select lists,
 * culture construction from LanguageCodes, loading of XML translation overrides, and text lookup
 * by key. LoadWebTranslations fills the shared Settings.TranslationOverrides list.
 * GetTranslationText reads that list first and falls back to the resource set in
 * Settings.Localizations. GetAbsenceStatusName builds label keys from absence codes and resolves
 * them through GetTranslationText, so it sees whatever overrides were last loaded.
 */
using System.Globalization;
using System.Reflection;
using Microsoft.Extensions.Logging;
using UMS.Common;
using UMS.Data.Controllers.Localization;
using UMS.Data.Models.Localization;

namespace GuardianWebCore.Providers
{
    public static class LanguageHelper
	{
        /// <summary>
        /// Default for GetAbsenceStatusName's languageType; it is passed to
        /// Convert_LanguageTypes_To_LanguageCodes like any other value.
        /// </summary>
        private const UMS.Common.LanguageTypes NotSelectedLanguageType = (UMS.Common.LanguageTypes)1000000;

        /// <summary>
        /// Returns a new SelectList with the same values and, for Danish only, Danish display text.
        /// A value is translated when Enum.TryParse accepts it (a member name or a numeric string)
        /// and the dictionary holds that member. Otherwise, and for every other language, the
        /// original text is kept. Example: Value "Last7Days" in Danish gives "Sidste 7 dage", while
        /// an unknown value keeps its text.
        /// </summary>
        public static Microsoft.AspNetCore.Mvc.Rendering.SelectList TranslateReportIntervalEnum(
            Microsoft.AspNetCore.Mvc.Rendering.SelectList sl,
            UMS.Common.LanguageTypes language)
        {
            // Translation dictionary
            var translations = new Dictionary<UMS.Data.Models.Absence.ReportIntervalEnum, string>
    {
        { UMS.Data.Models.Absence.ReportIntervalEnum.EverythineFromStartOfLearningPeriod, "Alt" },
        { UMS.Data.Models.Absence.ReportIntervalEnum.Last30Days , "Sidste 30 dage" },
        { UMS.Data.Models.Absence.ReportIntervalEnum.Last7Days  , "Sidste 7 dage" },
        { UMS.Data.Models.Absence.ReportIntervalEnum.Last2Months, "Sidste 2 måneder" },
        { UMS.Data.Models.Absence.ReportIntervalEnum.LastMonth  , "Sidste måned" },
        { UMS.Data.Models.Absence.ReportIntervalEnum.Custom     , "Valgfri periode" },
        { UMS.Data.Models.Absence.ReportIntervalEnum.Forløb     , "Skoleforløb" },
        { UMS.Data.Models.Absence.ReportIntervalEnum.UddannelsesForløb, "Uddannelsesforløb" },
        { UMS.Data.Models.Absence.ReportIntervalEnum.ThisMonth  , "Denne måned" },
        { UMS.Data.Models.Absence.ReportIntervalEnum.Semester   , "Semester" },
        { UMS.Data.Models.Absence.ReportIntervalEnum.Mix        , "Blandet" }
    };

            // Build the translated item list (don’t mutate the original)
            var translatedItems = sl.Select(item =>
                new Microsoft.AspNetCore.Mvc.Rendering.SelectListItem
                {
                    Value = item.Value,
                    Text = language == UMS.Common.LanguageTypes.Danish &&
                           Enum.TryParse<UMS.Data.Models.Absence.ReportIntervalEnum>(item.Value, out var enumValue)
                               ? (translations.TryGetValue(enumValue, out var danishText) ? danishText : item.Text)
                               : item.Text
                }).ToList();

            // Return brand new SelectList
            return new Microsoft.AspNetCore.Mvc.Rendering.SelectList(translatedItems, "Value", "Text");
        }
        /// <summary>
        /// Parses a numeric string and returns -1 for null, empty, non-numeric or out-of-range
        /// input, so "42" gives 42 and "abc" gives -1. An actual "-1" input cannot be told apart
        /// from a failure.
        /// </summary>
        public static int ConvertEnumToInt(string intString)
        {
            if (int.TryParse(intString, out int endIndex))
            {
                return endIndex;
            }

            return -1;
        }


        /// <summary>
        /// Reads translation XML files into a local list and publishes it to
        /// Settings.TranslationOverrides only at the end, so readers never see a partly built set.
        /// A missing folder, a duplicate culture or an unexpected error returns early and leaves
        /// the previous overrides in place. A folder with no matching files publishes an empty
        /// list.
        /// </summary>
        public static void LoadWebTranslations(ILogger logger)
        {
            // Make a new list of translations since you want to update them in one go and not have the Resourcesystem halfway implemented
            List<Translation> myTranslationSet = new();

            try
            {
                // Scan the CustomStyle folder for one or more translation files.
                string Prefix = ((Settings.inifile != null) ? Settings.inifile.Name + "_" : "") + @"Translations.";
                string Extension = @".xml";
                // The folder is resolved next to the executing assembly, not the current working
                // directory.
                string BaseFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                var CustomLocalizationPath = Path.Combine(BaseFolder, @"CustomStyle", @"Localization");
                if (!Directory.Exists(CustomLocalizationPath))
                {
                    // No custom translations needed.
                    return;
                }

                var fileInfos = Directory.GetFiles(CustomLocalizationPath).Select(f => new FileInfo(f));
                foreach (var f in fileInfos.Where(f => f.Name.StartsWith(Prefix) && String.Equals(f.Extension, Extension, StringComparison.OrdinalIgnoreCase)))
                {
                    // A file that cannot be read or parsed is logged and skipped, so one bad file
                    // does not stop the others from loading.
                    try
                    {
                        var fileContent = File.ReadAllText(f.FullName);

                        // Try and load the translationset
                        myTranslationSet.Add(TranslationsManager.LoadTranslation(fileContent));
                    }
                    catch (Exception ex)
                    {
                        logger.LogError(ex, $@"({Settings.UserManagement.GetActualAsyncMethodName(nameof(LoadWebTranslations))}) Failed to load {f.FullName} as Translation file

{String.Join("\r\n", ex)}");
                    }
                }

                // Cultures are compared in lower case, so "da-DK" and "DA-dk" from two files count
                // as a duplicate, and the whole new set is discarded.
                if (myTranslationSet.GroupBy(t => t.Culture.ToLowerInvariant()).Any(g => g.Count() > 1))
                {
                    // Duplicate cultures are not allowed
                    logger.LogError(@"(" + Settings.UserManagement.GetActualAsyncMethodName(nameof(LoadWebTranslations)) + @") Duplicate translated cultures");
                    return;
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, @"(" + Settings.UserManagement.GetActualAsyncMethodName(nameof(LoadWebTranslations)) + @")

" + String.Join("\r\n", ex));
                return;
            }

            // Update the translations
            Settings.TranslationOverrides = myTranslationSet;
        }

        public static CultureInfo GetCulture()
        {
            const LanguageCodes lc = LanguageCodes.English;
            string languageCode = Enum.GetName(typeof(LanguageCodes), lc);
            CultureInfo culture = new CultureInfo(languageCode.Replace(@"_", @"-"));
            return culture;
        }
        public static CultureInfo GetCultureInfo(LanguageCodes LanguageCode)
        {
            string languageCode = Enum.GetName(typeof(LanguageCodes), LanguageCode);
            CultureInfo culture = new CultureInfo(languageCode.Replace(@"_", @"-"));
            return culture;
        }

        public static string GetTranslationText(string key, LanguageCodes? languageCodes = null)
        {
            // The lookup culture is da-DK, and an override whose Culture matches that name
            // case-insensitively takes priority over the resource file.
            CultureInfo selectedCulture = CultureInfo.CreateSpecificCulture("da-DK");
            var translation = Settings.TranslationOverrides.FirstOrDefault(t => t.Culture.Equals(selectedCulture.Name, StringComparison.OrdinalIgnoreCase));
            if (translation != null && translation.Entries.TryGetValue(key, out var translationText))
            {
                // A key present in the overrides with a null text yields the placeholder "{key}"
                // instead of falling through to the resource file.
                return translationText ?? @"{" + key + @"}";
            }

            // Else retrieve default translation from resourcefile
            System.Resources.ResourceSet resourceSet = Settings.Localizations.GetResourceSet(selectedCulture, true, true);
            // GetResourceSet with tryParents true can return a parent culture's set. A key missing
            // there too also returns the placeholder, e.g. "{late_label}".
            string? message = resourceSet.GetString(key);
            return message ?? @"{" + key + @"}";
        }

        /// <summary>
        /// Maps an absence code to a label key and looks it up through GetTranslationText; any code
        /// not listed throws ArgumentOutOfRangeException.
        /// </summary>
        public static string? GetAbsenceStatusName(UMS.Common.Absence.AbsenceCodes AbsenceStatus, UMS.Common.LanguageTypes languageType = NotSelectedLanguageType)
        {
            switch (AbsenceStatus)
            {
                case UMS.Common.Absence.AbsenceCodes.Present:
                    return LanguageHelper.GetTranslationText(@"present_label", UMS.Common.GlobalUMSVariables.Convert_LanguageTypes_To_LanguageCodes(languageType));
                case UMS.Common.Absence.AbsenceCodes.Late:
                    return LanguageHelper.GetTranslationText(@"late_label", UMS.Common.GlobalUMSVariables.Convert_LanguageTypes_To_LanguageCodes(languageType));
                case UMS.Common.Absence.AbsenceCodes.Legal:
                    return LanguageHelper.GetTranslationText(@"legal_label", UMS.Common.GlobalUMSVariables.Convert_LanguageTypes_To_LanguageCodes(languageType));
                case UMS.Common.Absence.AbsenceCodes.Illegal:
                    return LanguageHelper.GetTranslationText(@"illegal_label", UMS.Common.GlobalUMSVariables.Convert_LanguageTypes_To_LanguageCodes(languageType));
                case UMS.Common.Absence.AbsenceCodes.Absence:
                case UMS.Common.Absence.AbsenceCodes.Company:
                case UMS.Common.Absence.AbsenceCodes.Sick:
                case UMS.Common.Absence.AbsenceCodes.SickWithMedicalCertificate:
                    // These four codes share one rule, the enum member name in lower case plus
                    // "_label": Sick gives "sick_label" and SickWithMedicalCertificate gives
                    // "sickwithmedicalcertificate_label".
                    return LanguageHelper.GetTranslationText(AbsenceStatus.ToString().ToLowerInvariant() + "_label", UMS.Common.GlobalUMSVariables.Convert_LanguageTypes_To_LanguageCodes(languageType));
                default:
                    throw new ArgumentOutOfRangeException(nameof(AbsenceStatus), AbsenceStatus, null);
            }
        }
    }
}
