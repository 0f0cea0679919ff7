using System.Xml.Linq;
using UMS.Data.Models.Localization;

namespace UMS.Data.Controllers.Localization
{
    public static class TranslationsManager
    {
        /// <summary>
        /// Reads a translation file:
        /// &lt;Translation Culture="da-DK"&gt;&lt;Entry Key="present_label"&gt;Til stede&lt;/Entry&gt;...&lt;/Translation&gt;.
        /// Throws when the text is no such file or names no culture.
        /// </summary>
        public static Translation LoadTranslation(string xml)
        {
            XElement root = XDocument.Parse(xml).Root!;
            string culture = (string?)root.Attribute("Culture");
            if (root.Name.LocalName != "Translation" || string.IsNullOrWhiteSpace(culture))
            {
                throw new FormatException("Not a translation file: the root must be <Translation Culture=\"...\">.");
            }
            var translation = new Translation { Culture = culture };
            foreach (XElement entry in root.Elements("Entry"))
            {
                translation.Entries[(string)entry.Attribute("Key")!] = entry.Value;
            }
            return translation;
        }
    }
}
