/*
 * Tests the site's student page and its chart, overview, timetable, export and note endpoints,
 * logged in as admin or as an outsider. One site is shared by every test in the class. Seeding
 * happens once per site, from the first test's constructor: Anna gets four 45-minute lessons two
 * days ago, one for each of statuses 0 to 3, plus notes, a grade and two warnings. Bo gets only a
 * student row. Tests that switch on LanguageCenterFeatures in the shared web settings reset it in
 * finally, so the other tests run with it off.
 */
using System.Net;
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.Data.SqlClient;
using Xunit;

namespace EnterpriseApplications.Tests
{
    /// <summary>
    /// The student page and its calls as admin uses them: Anna (connected to admin) has lessons with every status,
    /// a reason, a grade, a coming module test, a warning SMS and a note; Bo (connected) has nothing.
    /// </summary>
    public class StudentPageTests : IClassFixture<WebSiteFixture>
    {
        /// <summary>
        /// xUnit makes a new instance for each test but passes the same fixture, so keying by
        /// fixture keeps the seed to one run per site.
        /// </summary>
        private static readonly Dictionary<WebSiteFixture, (int Anna, int Bo)> seeded = new();
        private readonly WebSiteFixture site;
        private readonly int anna, bo;
        /// <summary>
        /// Midnight two days before today. Anna's lessons, note, grade and first warning all fall
        /// on this day.
        /// </summary>
        private static readonly DateTime Day = DateTime.Today.AddDays(-2);

        public StudentPageTests(WebSiteFixture site)
        {
            this.site = site;
            if (!seeded.TryGetValue(site, out var ids))
            {
                // Anna is seeded before Bo, so her rows come first.
                ids = (Seed(site.Sql), Student(site.Sql, "Bo", "Berg"));
                seeded[site] = ids;
            }
            (anna, bo) = ids;
        }

        /// <summary>
        /// Reads the new student's ID back as MAX(ID), so no other SLI insert may run in between.
        /// Every student made here is linked to user 1, and the student number is the given name.
        /// </summary>
        private static int Student(SqlServerFixture sql, string given, string sur)
        {
            sql.Execute("INSERT INTO SLI (GivenName, SurName, CPR) VALUES (@p0, @p1, '0101051234')", given, sur);
            int id = Scalar<int>(sql, "SELECT MAX(ID) FROM SLI");
            sql.Execute("INSERT INTO Students (SLI_ID, StudieNr, ActivityType) VALUES (@p0, @p1, 'DU')", id, given);
            sql.Execute("INSERT INTO PAP_Users_Xref_SLI (PAP_Users_ID, SLI_ID) VALUES (1, @p0)", id);
            return id;
        }

        /// <summary>
        /// One timetable event per status, events 1 to 4, at 08:00, 09:00, 10:00 and 11:00, each 45
        /// minutes long: 180 minutes in all. Other tests check these numbers.
        /// </summary>
        private static int Seed(SqlServerFixture sql)
        {
            int id = Student(sql, "Anna", "Andersen");
            sql.Execute("INSERT INTO TimeTableContentAndFormatSettings (LanguageID, StudentSubject) VALUES (1, '<Activity>')");
            sql.Execute("INSERT INTO SkemaBrikkerAdminServers (SkemaBrikkerAdminServers_ID, TimeTableContentAndFormatSettings_ID) VALUES (1, 1)");
            int[] statuses = { 0, 1, 2, 3 };
            for (int i = 0; i < statuses.Length; i++)
            {
                DateTime start = Day.AddHours(8 + i);
                sql.Execute(@"INSERT INTO SkemaBrikkerNewEntries (SkemaBrikkerAdminServers_ID, SkemaBegivenhed_ID, Activity, ActivityType, ActivityDisplayName, RealStartDate, RealEndDate, RealStartDateTime, RealEndDateTime)
VALUES (1, @p0, 'DU3', 'DU', 'Dansk modul 3', @p1, @p1, @p2, @p3)", i + 1, Day, start, start.AddMinutes(45));
                sql.Execute("INSERT INTO SkemaBrikker_Students (SkemaBrikkerAdminServers_ID, SkemaBegivenhed_ID, SLI_ID) VALUES (1, @p0, @p1)", i + 1, id);
                sql.Execute("INSERT INTO Absence_Register (SkemaBrikkerAdminServers_ID, SkemaBegivenhed_ID, SLI_ID, status) VALUES (1, @p0, @p1, @p2)", i + 1, id, statuses[i]);
            }
            // A type 1 note on event 3: the reason "Tandlæge" that the page and the day overview
            // show.
            sql.Execute("INSERT INTO Absence_Notes (createtime, SLI_ID, note, notetype, SkemaBegivenhed_ID, SkemaBrikkerAdminServers_ID) VALUES (@p0, @p1, 'Tandlæge', 1, 3, 1)", Day, id);
            // A type 4 note written by user 1 and tied to no event. The outsider and DeleteNote
            // test looks it up by this type.
            sql.Execute("INSERT INTO Absence_Notes (createtime, SLI_ID, note, notedate, notetype, SkemaBegivenhed_ID, SkemaBrikkerAdminServers_ID, Pap_Users_ID) VALUES (@p0, @p1, 'Ringet hjem', @p0, 4, 0, 0, 1)", Day, id);
            sql.Execute("INSERT INTO Grades (SLI_ID, GradeDate, Subject, GradeType, Grade) VALUES (@p0, @p1, 'Dansk', 'Modultest', '10')", id, Day);
            // One warning at noon on Day and one at 00:01 today, the last day of the period.
            sql.Execute("INSERT INTO Absence_Reports_WarningsLog (SLI_ID, EntryID, SentDate) VALUES (@p0, 1, @p1), (@p0, 1, @p2)", id, new DateTimeOffset(Day.AddHours(12)), new DateTimeOffset(DateTime.Today.AddMinutes(1)));
            return id;
        }

        /// <summary>
        /// The query must return a value. A null result cannot be converted to a value type such as
        /// int and throws.
        /// </summary>
        private static T Scalar<T>(SqlServerFixture sql, string query, params object[] values)
        {
            using var connection = new SqlConnection(sql.ConnectionString);
            connection.Open();
            using var command = new SqlCommand(query, connection);
            for (int i = 0; i < values.Length; i++) command.Parameters.AddWithValue("@p" + i, values[i]);
            return (T)Convert.ChangeType(command.ExecuteScalar(), typeof(T));
        }

        private Task<HttpClient> LoggedIn() => site.AdminClientAsync();

        [Fact]
        public async Task ThePageShowsTheStudentsAbsenceGradesAndWarnings()
        {
            var client = await LoggedIn();
            // Decoded so Danish letters and & can be matched as plain text.
            string page = WebUtility.HtmlDecode(await client.GetStringAsync($"/Student/Index?SLI_ID={anna}"));

            Assert.Contains("Anna Andersen", page);
            // Half of Anna's 180 minutes are absence; the day overview test reports 90 of them.
            Assert.Contains("50%", page);
            Assert.Contains("Tandlæge", page);
            Assert.Contains("Lovligt fravær", page);
            Assert.Contains("<td>10</td>", page);
            // Warning times appear as dd-MM-yyyy HH:mm.
            Assert.Contains(Day.AddHours(12).ToString("dd-MM-yyyy HH:mm", new System.Globalization.CultureInfo("da-DK")), page);
            // A warning sent on the period's last day is in the period.
            Assert.Contains(DateTime.Today.AddMinutes(1).ToString("dd-MM-yyyy HH:mm", new System.Globalization.CultureInfo("da-DK")), page);
            // The script's calls carry the student as the actions' SLI_ID, with plain & between values.
            Assert.Contains($"/student/CreateNote?SLI_ID={anna}&activityType=All'", page);
            Assert.Contains($"/Student/PieChartData?SLI_ID={anna}\"", page);

            // Bo has no lessons, grades or warnings, so each section shows its empty text.
            string empty = WebUtility.HtmlDecode(await client.GetStringAsync($"/Student/Index?SLI_ID={bo}"));
            Assert.Contains("Intet fravær i perioden", empty);
            Assert.Contains("Ingen Karakterer", empty);
            Assert.Contains("Ingen advarsler i perioden", empty);
        }

        [Fact]
        public async Task ALanguageCentreShowsTheDuDatesAndTheCurrentModule()
        {
            // Made inside the test, so each run adds another student, who is linked to user 1 like
            // the others.
            int id = Student(site.Sql, "Dorte", "Dam");
            // Dates are stored as dd-MM-yyyy text, and the page shows them in the same form.
            site.Sql.Execute("UPDATE Students SET StartDato = '01-08-2025', SlutDato = '31-07-2030' WHERE SLI_ID = @p0", id);
            // A module test a week ahead at 09:00 lasting two hours, followed by a later one. The
            // page names the nearer one, Modultest 3, as the current module.
            DateTime test = DateTime.Today.AddDays(7).AddHours(9);
            site.Sql.Execute(@"INSERT INTO SkemaBrikkerNewEntries (SkemaBrikkerAdminServers_ID, SkemaBegivenhed_ID, Activity, ActivityType, ActivityDisplayName, ActivityDescription, RealStartDate, RealEndDate, RealStartDateTime, RealEndDateTime)
VALUES (1, 90, 'MT3', 'Ludus ModuleTest', 'Modultest 3', 'Dansk', @p0, @p0, @p1, @p2)", test.Date, test, test.AddHours(2));
            site.Sql.Execute("INSERT INTO SkemaBrikker_Students (SkemaBrikkerAdminServers_ID, SkemaBegivenhed_ID, SLI_ID) VALUES (1, 90, @p0)", id);
            // A later module test without a description.
            site.Sql.Execute(@"INSERT INTO SkemaBrikkerNewEntries (SkemaBrikkerAdminServers_ID, SkemaBegivenhed_ID, Activity, ActivityType, ActivityDisplayName, RealStartDate, RealEndDate, RealStartDateTime, RealEndDateTime)
VALUES (1, 91, 'MT4', 'Ludus ModuleTest', 'Modultest 4', @p0, @p0, @p1, @p1)", test.Date.AddDays(7), test.AddDays(7));
            site.Sql.Execute("INSERT INTO SkemaBrikker_Students (SkemaBrikkerAdminServers_ID, SkemaBegivenhed_ID, SLI_ID) VALUES (1, 91, @p0)", id);
            // Static settings shared with every other test; finally sets the flag back to false.
            var settings = GuardianWebCore.Settings.WebSettings[0];
            settings.LanguageCenterFeatures = true;
            try
            {
                // Whitespace is collapsed so the label and value markup can be matched on one
                // line.
                string page = Regex.Replace(WebUtility.HtmlDecode(await (await LoggedIn()).GetStringAsync($"/Student/Index?SLI_ID={id}")), @"\s+", " ");
                Assert.Contains("Nuværende modul:</span> <span class=\"value\"> Modultest 3 </span>", page);
                Assert.Contains("DU-ret slutdato:</span> <span class=\"value\"> 31-07-2030 </span>", page);
                Assert.Contains("DU startdato:</span> <span class=\"value\"> 01-08-2025 </span>", page);
            }
            finally
            {
                settings.LanguageCenterFeatures = false;
            }
        }

        [Fact]
        public async Task AStudentTheUserCannotSeeGivesTheErrorPage()
        {
            // No student has ID 99999, so the page fails with status 500 and the error page.
            var answer = await (await LoggedIn()).GetAsync("/Student/Index?SLI_ID=99999");

            Assert.Equal(HttpStatusCode.InternalServerError, answer.StatusCode);
            Assert.Contains("Fejlmeddelelse", await answer.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task AUserNotConnectedToTheStudentGetsNoExportAndDeletesNoNote()
        {
            int note = Scalar<int>(site.Sql, "SELECT ID FROM Absence_Notes WHERE SLI_ID = @p0 AND notetype = 4", anna);
            // A logged-in user with no link to Anna.
            var outsider = await site.OutsiderClientAsync("outsider");

            // The export, the overview and the delete call each fail with status 500 for this
            // user.
            Assert.Equal(HttpStatusCode.InternalServerError, (await outsider.GetAsync($"/Student/DownloadCsv?SLI_ID={anna}&activityType=All")).StatusCode);
            Assert.Equal(HttpStatusCode.InternalServerError, (await outsider.GetAsync($"/Student/GetOverview?username=admin&activityType=All&reportInterval=1&SLI_ID={anna}")).StatusCode);
            Assert.Equal(HttpStatusCode.InternalServerError, (await outsider.GetAsync($"/student/DeleteNote?SLI_ID={anna}&id={note}")).StatusCode);
            // A note is deleted only under the student it belongs to.
            await (await LoggedIn()).GetAsync($"/student/DeleteNote?SLI_ID={bo}&id={note}");
            // Admin's delete, under Bo's SLI_ID, left Anna's note in place.
            Assert.Equal(1, Scalar<int>(site.Sql, "SELECT COUNT(*) FROM Absence_Notes WHERE ID = @p0", note));
        }

        [Fact]
        public async Task TheChartsGetTheMinutesByStatus()
        {
            var client = await LoggedIn();
            // The pie uses reportInterval 1 with empty dates. The bar uses interval 0 limited to
            // Day.
            var pie = JsonDocument.Parse(await client.GetStringAsync($"/Student/PieChartData?SLI_ID={anna}&activityType=All&reportInterval=1&fromDate=&toDate=")).RootElement;
            var bar = JsonDocument.Parse(await client.GetStringAsync($"/Student/BarChartData?SLI_ID={anna}&activityType=All&reportInterval=0&fromDate={Day:dd-MM-yyyy}&toDate={Day:dd-MM-yyyy}")).RootElement;

            // Total is 4 × 45 = 180 minutes. Illegal is 45, one lesson's worth, and comes with its
            // configured colour.
            Assert.Equal(180, pie.GetProperty("pieChartData").GetProperty("Total").GetSingle());
            Assert.Equal(45, pie.GetProperty("pieChartData").GetProperty("Illegal").GetSingle());
            Assert.Equal("#f44336", pie.GetProperty("absenceColors").GetProperty("IllegalAbsenceColor").GetString());
            // All lessons fall on Day, so there is a single week entry, numbered by ISO week. Late
            // is one lesson, 45 minutes.
            var week = Assert.Single(bar.GetProperty("barChartResult").EnumerateArray());
            Assert.Equal(System.Globalization.ISOWeek.GetWeekOfYear(Day), week.GetProperty("Week").GetInt32());
            Assert.Equal(45, week.GetProperty("Late").GetSingle());
        }

        [Fact]
        public async Task TheDayOverviewGivesTheDaysMinutesAndReasons()
        {
            var client = await LoggedIn();
            var days = JsonDocument.Parse(await client.GetStringAsync($"/Student/GetOverview?username=admin&activityType=All&reportInterval=1&fromDate=&toDate=&SLI_ID={anna}&showingOptions=0")).RootElement;

            // One period holding one day: 180 minutes available and 90 absent. The note's text is
            // given as the first reason.
            var day = Assert.Single(Assert.Single(days.EnumerateArray()).GetProperty("Days").EnumerateArray());
            Assert.Equal((180, 90), (day.GetProperty("AvailableMinutes").GetInt32(), day.GetProperty("AbsenceMinutes").GetInt32()));
            Assert.Equal("Tandlæge", day.GetProperty("StudentReasons")[0].GetString());
        }

        [Fact]
        public async Task TheTimetableReadsTheStudentsLessons()
        {
            var client = await LoggedIn();
            // An empty form is enough for the read.
            var answer = await client.PostAsync($"/Student/Read?SLI_ID={anna}&activityType=All", new FormUrlEncodedContent(new Dictionary<string, string>()));
            var events = JsonDocument.Parse(await answer.Content.ReadAsStringAsync()).RootElement.GetProperty("Data");

            // All four of Anna's lessons, the first being the 08:00 one.
            Assert.Equal(4, events.GetArrayLength());
            Assert.Equal("Dansk modul 3", events[0].GetProperty("Title").GetString());
            Assert.Equal(Day.AddHours(8), events[0].GetProperty("Start").GetDateTime());
        }

        [Fact]
        public async Task ANoteIsAddedAndDeleted()
        {
            var client = await LoggedIn();
            // The & in the message is escaped so that it arrives as part of the note.
            var created = await client.GetAsync($"/student/CreateNote?SLI_ID={bo}&activityType=All&message={Uri.EscapeDataString("Møde & samtale")}");
            // The redirect goes back to Bo's student page with the same activity type.
            Assert.Equal($"/Student?SLI_ID={bo}&activityType=All", created.Headers.Location.OriginalString);
            int id = Scalar<int>(site.Sql, "SELECT ID FROM Absence_Notes WHERE SLI_ID = @p0 AND notetype = 4 AND note = @p1", bo, "Møde & samtale");

            var settings = GuardianWebCore.Settings.WebSettings[0];
            // With LanguageCenterFeatures on, Bo's page lists the note with a delete link in
            // data-href; the regex takes the first such link on the page.
            settings.LanguageCenterFeatures = true;
            try
            {
                string page = WebUtility.HtmlDecode(await client.GetStringAsync($"/Student/Index?SLI_ID={bo}"));
                Assert.Contains("Møde & samtale", page);
                var href = Regex.Match(page, "data-href=\"([^\"]*)\"").Groups[1].Value;
                Assert.Equal($"/student/DeleteNote?SLI_ID={bo}&id={id}", href);
                // Following the link redirects.
                Assert.Equal(HttpStatusCode.Redirect, (await client.GetAsync(href)).StatusCode);
            }
            finally
            {
                settings.LanguageCenterFeatures = false;
            }
            // Bo has no notes left, so the delete went through.
            Assert.Equal(0, Scalar<int>(site.Sql, "SELECT COUNT(*) FROM Absence_Notes WHERE SLI_ID = @p0", bo));
        }
    }
}
