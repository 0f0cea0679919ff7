/*
 * Checks that a translation file placed in CustomStyle/Localization beside the library assembly
 * replaces one built-in Danish absence label, while other labels keep their built-in text. The new
 * label takes effect only after LoadWebTranslations has read the file.
 */
using System.Reflection;
using GuardianWebCore.Providers;
using Microsoft.Extensions.Logging.Abstractions;
using UMS.Common;
using UMS.Common.Absence;
using Xunit;

namespace EnterpriseApplications.Tests
{
    public class TranslationTests
    {
        [Fact]
        public void ATranslationFileOverridesTheBuiltInLabel()
        {
            string folder = Path.Combine(Path.GetDirectoryName(typeof(LanguageHelper).Assembly.Location)!, "CustomStyle", "Localization");
            Directory.CreateDirectory(folder);
            try
            {
                Assert.Equal("For sent", LanguageHelper.GetAbsenceStatusName(AbsenceCodes.Late, LanguageTypes.Danish));

                File.WriteAllText(Path.Combine(folder, "Translations.da-DK.xml"),
                    "<Translation Culture=\"da-DK\"><Entry Key=\"late_label\">Kom for sent</Entry></Translation>");
                LanguageHelper.LoadWebTranslations(NullLogger.Instance);

                Assert.Equal("Kom for sent", LanguageHelper.GetAbsenceStatusName(AbsenceCodes.Late, LanguageTypes.Danish));
                Assert.Equal("Lovligt fravær", LanguageHelper.GetAbsenceStatusName(AbsenceCodes.Legal, LanguageTypes.Danish));
            }
            finally
            {
                // Removes the folder and empties the override list, so later tests see the
                // built-in labels again.
                Directory.Delete(folder, true);
                GuardianWebCore.Settings.TranslationOverrides = new List<UMS.Data.Models.Localization.Translation>();
            }
        }
    }
}
