/*
 * Checks which students the home page lists for a logged-in user, in what order, with which
 * absence percentages and which "Viser … af …" line, against one set of seeded rows. The
 * constructor seeds the database once per fixture. Each test then fetches pages as the admin
 * client through HomeAsync, which scrapes names, percentages and the paging line from the HTML, or
 * reads the JSON that Search and GetOtherUsers return.
 */
using System.Net;
using System.Reflection;
using System.Text.Json;
using System.Text.RegularExpressions;
using GuardianWebCore.Models;
using GuardianWebCore.Providers;
using Xunit;

namespace EnterpriseApplications.Tests
{
    /// <summary>
    /// The home page of a language-centre site: admin's connected students (Anna, Bo, Dorte active, Carl departed),
    /// Frida seen through the ViewAllUsersDBField, and Erik, connected to karin under the grouping code both users hold.
    /// </summary>
    public class HomeTests : IClassFixture<WebSiteFixture>
    {
        /// <summary>
        /// xUnit builds a new HomeTests for every test but shares the fixture, so this static set
        /// makes the seeding below run once per fixture: Add is true only the first time a fixture
        /// is seen. Seeding twice would duplicate every student and break counts such as "af 4
        /// Personer".
        /// </summary>
        private static readonly HashSet<WebSiteFixture> seeded = new();
        private readonly WebSiteFixture site;

        public HomeTests(WebSiteFixture site)
        {
            this.site = site;
            if (seeded.Add(site))
            {
                var sql = site.Sql;
                sql.Execute("UPDATE PAP_Settings SET LanguageCenter = 1, ViewAllUsersDBField = 'Internship_MunicipalCode'");
                // The seeding relies on identity values: admin is PAP_Users 1, karin becomes 2 and
                // K101 becomes grouping code 1, which is why the Xref rows link users 1 and 2 to
                // code 1.
                sql.Execute("INSERT INTO PAP_Users (UserName, GivenName, SurName) VALUES ('karin', 'Karin', 'Kragh')");
                sql.Execute("INSERT INTO PAP_GroupingCodes (Code) VALUES ('K101')");
                sql.Execute("INSERT INTO PAP_Users_Xref_PAP_GroupingCodes (PAP_Users_ID, PAP_GroupingCodes_ID) VALUES (1, 1), (2, 1)");
                // Carl's null activity leaves him without a Students row, which is what makes him
                // departed. The SLI rows get IDs 1 to 6 in this order, and the lessons below use 1
                // for Anna and 2 for Bo.
                foreach (var (given, sur, connectedTo, activity, category) in new[] { ("Anna", "Andersen", 1, "DU", "A"), ("Bo", "Berg", 1, "FVU", "B"),
                    ("Carl", "Christensen", 1, null, null), ("Dorte", "Dahl", 1, "DU", "B"), ("Erik", "Eriksen", 2, "DU", "A"), ("Frida", "Fisker", 0, "DU", "A") })
                {
                    sql.Execute("INSERT INTO SLI (GivenName, SurName, CPR) VALUES (@p0, @p1, '0101001234')", given, sur);
                    if (activity != null)
                    {
                        // Only Frida gets K101 in Internship_MunicipalCode, the column named in
                        // ViewAllUsersDBField, so users holding K101 see her without a connection.
                        sql.Execute("INSERT INTO Students (SLI_ID, StudieNr, ActivityType, Internship_CategoryCode, Internship_MunicipalCode) " +
                            "VALUES ((SELECT MAX(ID) FROM SLI), @p0, @p1, @p2, @p3)", given.ToLower(), activity, category, given == "Frida" ? "K101" : null);
                    }
                    if (connectedTo > 0)
                    {
                        sql.Execute("INSERT INTO PAP_Users_Xref_SLI (PAP_Users_ID, SLI_ID, PAP_GroupingCodes_ID) VALUES (@p0, (SELECT MAX(ID) FROM SLI), @p1)",
                            connectedTo, connectedTo == 2 ? 1 : null);
                    }
                }
                // Yesterday's lessons: Anna illegal absent in one of two, Bo legal absent in his one; Dorte has none.
                sql.Execute("INSERT INTO SkemaBrikkerAdminServers (SkemaBrikkerAdminServers_ID, TimeTableContentAndFormatSettings_ID, DefaultAbsenceCode) VALUES (1, 1, 0)");
                // A null status means attended, so no Absence_Register row is written. Anna is
                // absent from 1 of 2 lessons, giving 50 %, and Bo from 1 of 1, giving 100 %, so
                // both absence statuses count.
                foreach (var (lesson, sli, status) in new (int, int, int?)[] { (1, 1, 3), (2, 1, null), (3, 2, 2) })
                {
                    // Lesson n starts yesterday at 8 + n o'clock (lesson 1 at 09:00) and lasts 45
                    // minutes.
                    var start = DateTime.Today.AddDays(-1).AddHours(8 + lesson);
                    sql.Execute("INSERT INTO SkemaBrikkerNewEntries (SkemaBrikkerAdminServers_ID, SkemaBegivenhed_ID, RealStartDate, RealEndDate, RealStartDateTime, RealEndDateTime) " +
                        "VALUES (1, @p0, @p1, @p1, @p1, @p2)", lesson, start, start.AddMinutes(45));
                    sql.Execute("INSERT INTO SkemaBrikker_Students (SkemaBrikkerAdminServers_ID, SkemaBegivenhed_ID, SLI_ID) VALUES (1, @p0, @p1)", lesson, sli);
                    if (status != null)
                    {
                        sql.Execute("INSERT INTO Absence_Register (SkemaBrikkerAdminServers_ID, SkemaBegivenhed_ID, SLI_ID, status) VALUES (1, @p0, @p1, @p2)", lesson, sli, status);
                    }
                }
            }
        }

        private Task<HttpClient> LoggedInAsync() => site.AdminClientAsync();

        /// <summary>The student names of the home page's table, in order, and its "Viser … af …" line (all activity types unless asked).</summary>
        private async Task<(List<string> Names, string Showing, List<string> Percents)> HomeAsync(string query, string activityType = "All")
        {
            // activityType is always sent first, so query must start with "&".
            var page = await (await LoggedInAsync()).GetAsync("/Home/Index?activityType=" + activityType + query);
            var html = await page.Content.ReadAsStringAsync();
            Assert.True(page.StatusCode == HttpStatusCode.OK, html);
            // Cutting at the students table keeps links earlier on the page out of the names.
            // Without the table, IndexOf gives -1 and the slice throws.
            var table = html[html.IndexOf("<table id=\"students\"")..];
            // A name is the text of a link whose URL contains SLI_ID=digits. A percentage is a
            // cell such as "<td>50 %</td>", with commas allowed for decimals.
            var names = Regex.Matches(table, "SLI_ID=\\d+[^\"]*\">([^<]+)</a>").Select(m => m.Groups[1].Value).ToList();
            var percents = Regex.Matches(table, "<td>([\\d,]+) %</td>").Select(m => m.Groups[1].Value).ToList();
            return (names, Regex.Match(html, "Viser \\d+ til \\d+ af \\d+ Personer").Value, percents);
        }

        [Fact]
        public async Task TheHomePageListsTheUsersActiveStudents()
        {
            var (names, showing, percents) = await HomeAsync("");
            // Carl has no Students row and Erik is karin's, while Frida comes in through K101,
            // which admin holds.
            Assert.Equal(["Anna Andersen", "Bo Berg", "Dorte Dahl", "Frida Fisker"], names);
            Assert.Equal(["50", "100", "0", "0"], percents);
            Assert.Equal("Viser 1 til 4 af 4 Personer", showing);
        }

        [Fact]
        public async Task SearchFindsActiveAndDepartedStudentsOfTheUser()
        {
            var client = await LoggedInAsync();
            // Upper-case "CHRIS" finds departed Carl by part of his surname.
            var found = JsonDocument.Parse(await client.GetStringAsync("/Home/Search?filter[filters][0][value]=CHRIS")).RootElement;
            Assert.Equal("Carl Christensen", Assert.Single(found.EnumerateArray()).GetProperty("FullName").GetString());
            Assert.Equal("[]", await client.GetStringAsync("/Home/Search?filter[filters][0][value]=nobody"));
        }

        [Fact]
        public async Task AnotherUsersStudentsAreShownToAUserOfTheSameGroupingCode()
        {
            var client = await LoggedInAsync();
            var others = JsonDocument.Parse(await client.GetStringAsync("/Home/GetOtherUsers")).RootElement;
            Assert.Contains(others.EnumerateArray(), u => u.GetProperty("UserName").GetString() == "karin");

            // Erik is karin's own student, and Frida appears for karin as well because karin also
            // holds K101.
            Assert.Equal(["Erik Eriksen", "Frida Fisker"], (await HomeAsync("&otherUserName=karin")).Names);
        }

        [Fact]
        public async Task SortingAndTheCategoryFilterApplyToAllStudentsBeforePaging()
        {
            // Page size 1 shows that sorting runs over all four students before paging: Frida
            // sorts last and Anna first, and by absence Bo (100 %) comes before Anna (50 %).
            Assert.Equal(["Frida Fisker"], (await HomeAsync("&sortString=name%20desc&pagesize=1")).Names);
            Assert.Equal(["Anna Andersen"], (await HomeAsync("&sortString=name%20asc&pagesize=1")).Names);
            Assert.Equal(["Bo Berg", "Anna Andersen"], (await HomeAsync("&sortString=absence%20desc&pagesize=2")).Names);
            // Category B leaves Bo and Dorte; sorted by first name, page 2 of size 1 is Dorte.
            var (names, showing, _) = await HomeAsync("&CategoryCode=B&sortString=firstnames%20asc&pagesize=1&page=2");
            Assert.Equal(["Dorte Dahl"], names);
            Assert.Equal("Viser 2 til 2 af 2 Personer", showing);
        }

        [Fact]
        public async Task TheShowingOptionsAndTheActivityTypeChooseTheStudents()
        {
            // showingOptions 1 adds Erik, who isn't connected to admin, and 2 includes departed
            // Carl.
            Assert.Equal(["Anna Andersen", "Bo Berg", "Dorte Dahl", "Erik Eriksen", "Frida Fisker"], (await HomeAsync("&showingOptions=1")).Names);
            Assert.Contains("Carl Christensen", (await HomeAsync("&showingOptions=2")).Names);
            Assert.Equal(["Bo Berg"], (await HomeAsync("", "FVU")).Names);
            // A language centre shows the activity type DU when none is chosen.
            Assert.Equal(["Anna Andersen", "Dorte Dahl", "Frida Fisker"], (await HomeAsync("", "")).Names);
        }

        [Fact]
        public async Task APageBeyondTheLastIsEmptyAndPageZeroIsAnError()
        {
            // The total still counts all four students.
            var (names, showing, _) = await HomeAsync("&page=9");
            Assert.Empty(names);
            Assert.Equal("Viser 0 til 0 af 4 Personer", showing);
            var zero = await (await LoggedInAsync()).GetAsync("/Home/Index?page=0");
            Assert.Equal(HttpStatusCode.InternalServerError, zero.StatusCode);
        }
    }
}
