/*
 * These tests check how website settings are loaded from SQL Server. They seed PAP_Settings and
 * its linked licence and Scrive rows in the class fixture's database, then compare each field that
 * LoadWebsiteSettings maps for two sites. One site is fully filled in and the other has only a
 * host name and a display name.
 */
using GuardianWebCore.Models;
using GuardianWebCore.Providers;
using Microsoft.Extensions.Logging.Abstractions;
using UMS.Data.Models.Absence;
using Xunit;

namespace EnterpriseApplications.Tests
{
    public class WebsiteSettingsTests : IClassFixture<SqlServerFixture>
    {
        private readonly SqlServerFixture sql;

        public WebsiteSettingsTests(SqlServerFixture sql)
        {
            this.sql = sql;
            // These static connection settings are shared by the whole process, so the constructor
            // sets them before every test to point the loader at this fixture's database.
            SQLFunctions.SQLServer = sql.Server;
            SQLFunctions.SQLServerDataBaseName = sql.Database;
            SQLFunctions.SQLServerUser = sql.User;
            SQLFunctions.SQLServerPassword = sql.Password;
            GuardianWebCore.Settings.UserManagement = new UserManagement.UserManagement();
        }

        [Fact]
        public async Task LoadWebsiteSettingsReadsEverySiteWithItsScriveSettingsAndGrantsNoLicence()
        {
            // The site row below refers to these licence, server and Scrive rows by ID 1.
            sql.Execute("INSERT INTO LicenseKeys (CompanyName) VALUES (@p0)", "Skolen A/S");
            sql.Execute("INSERT INTO AdminServers (Description, Enviroment, Password) VALUES (@p0, @p1, @p2)", "Scrive", 1, "token-1");
            sql.Execute("INSERT INTO ScriveSettings (AdminServers_ID, dkMitID, dkMitIDErhverv) VALUES (1, @p0, @p1)", true, false);
            sql.Execute("""
                INSERT INTO PAP_Settings (LicenseKeys_ID, ScriveSettings_ID, LanguageID, HostHeaderName, SchoolName, DisplayName, SupportMail,
                    SQLSentence, ShowImages, TimeIntervalForCalculation, Mail_ID)
                VALUES (1, 1, 1, @p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7)
                """, "b.skole.dk", "https://skole.dk", "Skolen", "support@skole.dk", "Students.ActivityType = 'EUD'", false, (int)ReportIntervalEnum.ThisMonth, 2);
            // This row is inserted second but is expected first below, so the loader's ordering
            // does not follow insertion order.
            sql.Execute("INSERT INTO PAP_Settings (HostHeaderName, DisplayName) VALUES (@p0, @p1)", "a.skole.dk", "Skole A");

            var sites = await WebsiteSettings.LoadWebsiteSettings(NullLogger<WebsiteSettings>.Instance);

            Assert.Equal(new[] { "a.skole.dk", "b.skole.dk" }, sites.Select(s => s.HostHeaderName));
            var a = sites[0];
            Assert.Equal("Skole A", a.DisplayName);
            Assert.Equal("And (1 = 1)", a.SQLSentence);
            // With no linked rows, the IDs read as 0 and the Scrive token as "". An unset
            // ShowImages reads as true.
            Assert.Equal(0, a.LicenseKeys_ID);
            Assert.Equal(0, a.ScriveSettings_ID);
            Assert.Equal("", a.Scrive_AccessToken);
            Assert.True(a.ShowImages);
            Assert.Null(a.ViewAllUsersDBField);
            var b = sites[1];
            Assert.Equal("https://skole.dk", b.SchoolURL);
            Assert.Equal("support@skole.dk", b.SupportMail);
            Assert.Equal("And Students.ActivityType = 'EUD'", b.SQLSentence);
            Assert.Equal((UMS.Common.LanguageTypes)1, b.LanguageID);
            Assert.False(b.ShowImages);
            Assert.Equal(ReportIntervalEnum.ThisMonth, b.ReportIntervalEnum);
            Assert.Equal(2, b.Mail_ID);
            Assert.Equal(1, b.LicenseKeys_ID);
            Assert.Equal("Skolen A/S", b.LicenseKeyCompanyName);
            Assert.Equal(1, b.Scrive_Enviroment);
            Assert.Equal("token-1", b.Scrive_AccessToken);
            Assert.True(b.Scrive_dkMitID);
            Assert.False(b.Scrive_dkMitIDErhverv);
            // Only the site linked to Scrive settings is expected to carry a Scrive service.
            Assert.NotNull(b.scriveService);
            // Even site b, which has a licence key row, gets none of the licence flags.
            Assert.All(sites, s => Assert.False(s.AbsenceLicense || s.AbsenceExtendedLicense || s.ExtendedMunicipalityAccess || s.GradesLicense));
        }
    }
}
