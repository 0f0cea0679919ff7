/*
 * Builds one settings profile per PAP_Settings row, ordered by HostHeaderName. LoadWebsiteSettings
 * fills a DataSet, then maps each row into a new instance and normalises its SQL filter fragment.
 * It then loads that profile's Scrive settings over a separate connection, resolves the logo path,
 * decrypts the license and sets the license flags. Finally it builds a ScriveService from the
 * loaded environment and token. It throws when the table is empty or any profile's license has
 * expired, so one expired license stops all profiles from loading. ResolveEnum maps the stored
 * interval setting to a ReportInterval, opening a connection only for the kinds that need the
 * database.
 */
using System.Data;
using Microsoft.Data.SqlClient;
using GuardianWebCore.Providers;
using GuardianWebCore.Scrive;
using UMS.Common.Absence;
using UMS.Data.Controllers;
using UMS.Data.Controllers.Absence.Generators;
using UMS.Data.Models.Absence;
using UMS.Licenses;

namespace GuardianWebCore.Models;

public class WebsiteSettings
{
    /// <summary>
    /// Stays 0 when the row's LicenseKeys_ID is NULL. In that case the company name is also left
    /// out of the load log line.
    /// </summary>
    public int LicenseKeys_ID;
    public string LicenseError = "";
    public string ErrorMessage = "";
    public string LicenseKeyCompanyName = "";

    public bool AbsenceLicense;
    public bool AbsenceShowLegal = true;
    public bool AbsenceShowIllegal = true;
    public bool AbsenceShowLate = true;
    public bool AbsenceExtendedLicense;
    public bool ExtendedMunicipalityAccess;
    public bool GradesLicense;

    public UMS.Common.LanguageTypes LanguageID;
    public string DefaultDomain = "";
    public string HostHeaderName = "";
    public string USMHomePageTitleDK = "";
    public string USMHomePageTitleUS = "";
    public string HeadLineDK = "";
    public string HeadLineUS = "";
    public string SchoolURL = "";

    public string DisplayName = "";
    public string Address = "";
    public string SupportMail = "";
    public string PhoneNumber = "";

    /// <summary>
    /// Null when the column is NULL, unlike most string settings, which default to empty.
    /// </summary>
    public string ViewAllUsersDBField;
    public string ReportLegalNotice = "";
    private string logoFileName = "";

    public bool UseCPR = true;
    /// <summary>
    /// After loading, this is "And (1 = 1)" when the stored value is blank; otherwise it is
    /// prefixed with "And" when needed.
    /// </summary>
    public string SQLSentence = "";
    public ReportInterval ReportInterval;
    public ReportIntervalEnum ReportIntervalEnum;
    public bool ShowStudentsAsPupil;
    public bool ShowImages = true;
    public bool LanguageCenterFeatures;
    public bool ShowFormsLogin = true;

    /// <summary>
    /// Access token used for the Scrive API
    /// </summary>
    public string Scrive_AccessToken { get; set; } = "";
    public int ScriveSettings_ID { get; set; }
    public int Scrive_Enviroment { get; set; }
    public bool Scrive_dkMitID { get; set; }
    public bool Scrive_dkMitIDErhverv { get; set; }
    /// <summary>
    /// Created once per profile, at the end of loading, from Scrive_Enviroment and
    /// Scrive_AccessToken.
    /// </summary>
    public ScriveService scriveService { get; set; }

    public int Mail_ID;

    /// <summary>
    /// Always returns the default Logo, unless the website has its own variation
    /// </summary>
    public string LogoFileName
    {
        // Falls back to "logo.png" only when the stored value is exactly empty.
        // LoadWebsiteSettings always assigns a non-empty path, so the fallback applies only to
        // instances not built there.
        get => ResolveLogoPath(logoFileName);
        set => logoFileName = value;
    }

    private static string ResolveLogoPath(string path) => path != "" ? path : "logo.png";
    
    /// <summary>
    /// Main function that loads all needed settings and validates the current license.
    /// Throws an exception if there is an error with the license
    /// </summary>
    public static async Task<List<WebsiteSettings>> LoadWebsiteSettings(ILogger<WebsiteSettings> logger)
    {
        logger.LogInformation("Loading website settings...");
        await using var sqlc = await SQLFunctions.Connect();
        const string SQLStr = """

                              Select PAP_Settings.*
                              , IsNull((Select CompanyName From LicenseKeys Where ID = PAP_Settings.LicenseKeys_ID), '') As CompanyName
                              From PAP_Settings 
                              Order By HostHeaderName

                              """;
        var dt = new DataSet();
        var cmd = new SqlCommand(SQLStr, sqlc);
        var da = new SqlDataAdapter(cmd);
        // Fill reads every row into memory before the loop, so no reader is open on the connection
        // when license.Decrypt uses it inside the loop.
        da.Fill(dt);

        if (dt.Tables[0].Rows.Count == 0)
        {
            logger.LogError("Website could not be loaded - no rows found in pap_settings.");
            throw new Exception("Website could not be loaded - no rows found in pap_settings.");
        }
        var myWebsettings = new List<WebsiteSettings>();
        // Each direct cast throws if its column is NULL. Only ViewAllUsersDBField,
        // ScriveSettings_ID (which becomes 0), SQLSentence, Mail_ID and LicenseKeys_ID handle
        // NULL. ResolveEnum receives an empty user here.
        foreach (DataRow row in dt.Tables[0].Rows)
        {
            //Always goes through all rows in table, to load all settings profiles for each license
            var currentWebSetting = new WebsiteSettings
            {

                LanguageID = (UMS.Common.LanguageTypes)row["LanguageID"],
                DefaultDomain = (string)row["DefaultDomain"],
                HostHeaderName = (string)row["HostHeaderName"],
                USMHomePageTitleDK = (string)row["USMHomePageTitleDK"],
                USMHomePageTitleUS = (string)row["USMHomePageTitleUS"],
                HeadLineDK = (string)row["HeadLineDK"],
                HeadLineUS = (string)row["HeadLineUS"],
                SchoolURL = (string)row["SchoolName"],
                DisplayName = (string)row["DisplayName"],
                Address = (string)row["Address"],
                SupportMail = (string)row["SupportMail"],
                PhoneNumber = (string)row["PhoneNumber"],
                ViewAllUsersDBField = row["ViewAllUsersDBField"] == DBNull.Value ? null : (string)row["ViewAllUsersDBField"],
                ReportLegalNotice = (string)row["LegalNotice"],
                SQLSentence = string.IsNullOrWhiteSpace(row["SQLSentence"].ToString()) ? "And (1 = 1)" : row["SQLSentence"].ToString(),
                ShowStudentsAsPupil = (bool)row["ShowStudentsAsPupil"],
                AbsenceShowIllegal = (bool)row["Absence_ShowIllegal"],
                AbsenceShowLate = (bool)row["Absence_ShowLate"],
                AbsenceShowLegal = (bool)row["Absence_ShowLegal"],
                UseCPR = (bool)row["AllowCPR"],
                ShowImages = (bool)row["ShowImages"],
                LanguageCenterFeatures = (bool)row["LanguageCenter"],
                ScriveSettings_ID = row["ScriveSettings_ID"] != DBNull.Value ? (int)row["ScriveSettings_ID"] : 0,
                ShowFormsLogin = (bool)row["ShowFormsLogin"],
                ReportIntervalEnum = (ReportIntervalEnum)row["TimeIntervalForCalculation"],
                
                ReportInterval = await ResolveEnum((ReportIntervalEnum)row["TimeIntervalForCalculation"], "")
            };
            // Case-insensitive prefix check; for example, "Class = 1" becomes "And Class = 1",
            // while "and Class = 1" is left as it is.
            if (!string.IsNullOrWhiteSpace(currentWebSetting.SQLSentence) && !currentWebSetting.SQLSentence.StartsWith("and", StringComparison.OrdinalIgnoreCase))
            {
                currentWebSetting.SQLSentence = "And " + currentWebSetting.SQLSentence;
            }
            // Mail_ID stays 0 when the column is NULL.
            if (row["Mail_ID"] != DBNull.Value)
            {
                currentWebSetting.Mail_ID = (int)row["Mail_ID"];
            }

            // Must run before scriveService is built below, because it sets the environment and
            // token that the service uses.
            await LoadScriveSettings(currentWebSetting);

            // Default path, replaced only when a LogoFileName is given and that file exists in
            // CustomStyle under the application base directory.
            currentWebSetting.LogoFileName = "~/assets/logo/Logo.png";
            if (!string.IsNullOrWhiteSpace(row["LogoFileName"].ToString()))
            {
                if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + @"\CustomStyle\" + row["LogoFileName"]))
                {
                    currentWebSetting.LogoFileName = "~/CustomStyle/" + row["LogoFileName"];
                }
            }

            var license = new LicenseManager();
            currentWebSetting.LicenseKeyCompanyName = row["CompanyName"].ToString();
            // Decrypts the license for the row's key id when one is set, otherwise without an id.
            if (row["LicenseKeys_ID"] != DBNull.Value)
            {
                currentWebSetting.LicenseKeys_ID = (int)row["LicenseKeys_ID"];
                await license.Decrypt(sqlc, currentWebSetting.LicenseKeys_ID);
            }
            else
            {
                await license.Decrypt(sqlc);
            }

            // Only the expired code stops loading. The exception aborts the whole call, discarding
            // profiles already built.
            if (license.ExceptionCode == UMS.UMSExceptionCode.License_expired)
            {
                logger.LogError("License expired: {LicenseInfoStr}", license.LicenseInfoStr);
                throw new Exception(license.LicenseInfoStr);
            }
            currentWebSetting.AbsenceLicense = license.DoesLicenseExist(LicenseTypes.guardianAbsne);
            currentWebSetting.AbsenceExtendedLicense = license.DoesLicenseExist(LicenseTypes.guardianAbsneExternalAccess);
            currentWebSetting.ExtendedMunicipalityAccess = license.DoesLicenseExist(LicenseTypes.GuardianWebAccess_Municipality);
            currentWebSetting.GradesLicense = license.DoesLicenseExist(LicenseTypes.GuardianKarakterer);
            // Example: company "North" with key id 5 gives "North - "; key id 0 gives "" whatever
            // the company name is.
            var licenseKeyStr = string.IsNullOrWhiteSpace(currentWebSetting.LicenseKeyCompanyName) ? "" : currentWebSetting.LicenseKeyCompanyName + " - ";
            var licenseString = currentWebSetting.LicenseKeys_ID == 0 ? "" : licenseKeyStr;

            logger.LogInformation("Website settings loaded successfully.\r\n{LicenseString}{LicenseInfoStr}", licenseString, license.LicenseInfoStr);
            currentWebSetting.scriveService = new ScriveService(currentWebSetting.Scrive_Enviroment, currentWebSetting.Scrive_AccessToken);
            myWebsettings.Add(currentWebSetting);
        }

        // Closes the connection, though the await using would also dispose it.
        sqlc.Close();
        return myWebsettings;
    }

    /// <summary>
    /// Opens its own connection and puts the integer ScriveSettings_ID directly into the query.
    /// When no row matches, for example id 0, the environment stays 0, the token stays "" and both
    /// flags stay false.
    /// </summary>
    private static async Task LoadScriveSettings(WebsiteSettings item)
    {
        string SQLStr = $$"""

                          Select ScriveSettings.*
                          , AdminServers.Enviroment, AdminServers.Password As AccessToken

                          From ScriveSettings
                          Join AdminServers on AdminServers.ID = ScriveSettings.AdminServers_ID

                          Where
                          ScriveSettings.ID = {{item.ScriveSettings_ID}}

                          """;
        await using var sqlc = await SQLFunctions.Connect();
        var cmd = new SqlCommand(SQLStr, sqlc);
        await using var sqlReader = await cmd.ExecuteReaderAsync();
        if (sqlReader.HasRows)
        {
            sqlReader.Read();
            item.Scrive_Enviroment = (int)sqlReader["Enviroment"];
            // The token is stored encrypted in AdminServers.Password and decrypted before it is
            // kept.
            item.Scrive_AccessToken = GuardianWebCore.Settings.UserManagement.GetDecryptedValue(sqlReader["AccessToken"].ToString()!);
            item.Scrive_dkMitID = (bool)sqlReader["dkMitID"];
            item.Scrive_dkMitIDErhverv = (bool)sqlReader["dkMitIDErhverv"];
            sqlReader.Close();
        }

    }

    /// <summary>
    /// Only the three period kinds touch the database, and they are the only ones that use user.
    /// Any unlisted value falls back to Last30Days.
    /// </summary>
    public static async Task<ReportInterval> ResolveEnum(ReportIntervalEnum intervalEnum, string user)
    {
        return intervalEnum switch
        {
            ReportIntervalEnum.EverythineFromStartOfLearningPeriod => ReportIntervalGenerator.Everything,
            ReportIntervalEnum.ThisMonth => ReportIntervalGenerator.ThisMonth,
            ReportIntervalEnum.LastMonth => ReportIntervalGenerator.LastMonth,
            ReportIntervalEnum.Last7Days => ReportIntervalGenerator.Last7Days,
            ReportIntervalEnum.Last30Days => ReportIntervalGenerator.Last30Days,
            ReportIntervalEnum.Last8Weeks => ReportIntervalGenerator.Last8Weeks,
            ReportIntervalEnum.EducationPeriodLearninggroup => await WithConnection(c => ReportIntervalGenerator.EducationPeriod(c, user)),
            ReportIntervalEnum.SchoolPeriod => await WithConnection(c => ReportIntervalGenerator.SchoolPeriod(c, user)),
            ReportIntervalEnum.CurrentSemester => await WithConnection(c => ReportIntervalGenerator.CurrentSemester(c)),
            _ => ReportIntervalGenerator.Last30Days,
        };
    }

    /// <summary>
    /// The connection is disposed only after generate has returned synchronously, so the generator
    /// must not keep it.
    /// </summary>
    private static async Task<ReportInterval> WithConnection(Func<SqlConnection, ReportInterval> generate)
    {
        await using var sqlc = await SQLFunctions.Connect();
        return generate(sqlc);
    }
}
