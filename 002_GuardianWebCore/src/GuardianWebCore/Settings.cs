using System.Collections.Generic;
using System.Resources;
using GuardianWebCore.Models;
using UMS.Data.Models.Localization;

namespace GuardianWebCore
{
    /// <summary>
    /// The site's settings, loaded once at start and read by the controllers, providers and views.
    /// </summary>
    public static class Settings
    {
        /// <summary>One entry per PAP_Settings row; the site uses the first.</summary>
        public static List<WebsiteSettings> WebSettings;
        public static Models.Settings.AbsenceSettings AbsenceSettings;
        /// <summary>The UMS settings (UserManagement.ini): SQL server, mail accounts, time zone.</summary>
        public static global::UserManagement.UserManagement UserManagement;
        /// <summary>The ini-file profile the site runs under, or null; its name prefixes the translation files.</summary>
        public static UMS.Common.IniFileSettings.IniFile inifile;
        /// <summary>Sub-folder of the students' pictures (~/assets/profile/) for this profile.</summary>
        public static string InifilePathAddon = "";
        /// <summary>Texts that override the built-in ones, from CustomStyle/Localization.</summary>
        public static List<Translation> TranslationOverrides = new List<Translation>();
        /// <summary>The built-in texts (Properties/Localization.resx).</summary>
        public static ResourceManager Localizations = new ResourceManager("GuardianWebCore.Properties.Localization", typeof(Settings).Assembly);
        /// <summary>The MitID sign-ins in progress.</summary>
        public static ScriveTransactionsService ScriveTransactionsService_RequestList = new ScriveTransactionsService();
    }
}
