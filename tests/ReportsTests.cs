/*
 * Calls the language-centre site's day-to-day overview and monthly report over HTTP as the
 * logged-in admin, on data that ExportData.Seed writes. The constructor turns LanguageCenter on
 * and seeds for each test instance. The date strings use Danish culture and the dd.MMMM.yyyy
 * pattern, the form the pages' date pickers send. The overview's JSON is checked per student
 * SLI_ID, and the report's zip is opened with each PDF reduced to text by ExportData.PdfText.
 */
using System.IO.Compression;
using System.Net;
using System.Text.Json;
using Xunit;

namespace EnterpriseApplications.Tests
{
    /// <summary>The day-to-day overview and the monthly report of a user with several students (ExportData's).</summary>
    public class ReportsTests : IClassFixture<WebSiteFixture>
    {
        private readonly WebSiteFixture site;
        /// <summary>
        /// From starts one day before ExportData.Day, so the seeded day falls inside the report
        /// range.
        /// </summary>
        private static readonly string From = ExportData.Day.AddDays(-1).ToString("dd.MMMM.yyyy", new System.Globalization.CultureInfo("da-DK"));
        // A month whose Danish name the invariant culture does not read.
        private static readonly string OverviewFrom = new DateTime(ExportData.Day.Year - 1, 10, 1).ToString("dd.MMMM.yyyy", new System.Globalization.CultureInfo("da-DK"));
        /// <summary>
        /// To is today, so both ranges end at today.
        /// </summary>
        private static readonly string To = DateTime.Today.ToString("dd.MMMM.yyyy", new System.Globalization.CultureInfo("da-DK"));

        public ReportsTests(WebSiteFixture site)
        {
            this.site = site;
            // Read when the site starts: both pages belong to a language-centre site.
            site.Sql.Execute("UPDATE PAP_Settings SET LanguageCenter = 1");
            // This runs for every test, since xUnit builds a new instance for each.
            ExportData.Seed(site.Sql);
        }

        private Task<HttpClient> LoggedIn() => site.AdminClientAsync();

        [Fact]
        public async Task TheDayToDayOverviewHasEachStudentsDays()
        {
            var client = await LoggedIn();
            string home = await client.GetStringAsync("/");
            Assert.Contains("href=\"/DayToDayOverview\"", home);
            Assert.Contains("href=\"/Reports\"", home);
            Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/DayToDayOverview/Index")).StatusCode);

            // As the page asks: the user in otherUserName, the dates as its date pickers write them.
            using var days = JsonDocument.Parse(await client.GetStringAsync($"/DayToDayOverview/GetOverview?otherUserName=admin&activityType=All&reportInterval=0&fromDate={OverviewFrom}&toDate={To}"));
            // The students are keyed by SLI_ID so the checks do not depend on the order the JSON
            // lists them in.
            var students = days.RootElement.EnumerateArray().ToDictionary(s => s.GetProperty("Info").GetProperty("SLI_ID").GetInt32(), s => s.GetProperty("Days"));
            Assert.Equal(new[] { 501, 502, 503 }, students.Keys.Order());
            Assert.Equal("Åse Ørsted", days.RootElement.EnumerateArray().First(s => s.GetProperty("Info").GetProperty("SLI_ID").GetInt32() == 501).GetProperty("Info").GetProperty("Name").GetString());
            var day = Assert.Single(students[501].EnumerateArray());
            // 135 available and 90 absence minutes on the single seeded day give 90 / 135 =
            // 66,67%, the absence the monthly report prints.
            Assert.Equal((135, 90), (day.GetProperty("AvailableMinutes").GetInt32(), day.GetProperty("AbsenceMinutes").GetInt32()));
            Assert.Equal("Tandlæge på Ærø", day.GetProperty("StudentReasons")[0].GetString());
            // Student 503 is listed but has no days.
            Assert.Empty(students[503].EnumerateArray());
        }

        [Fact]
        public async Task TheMonthReportIsAZipWithAPdfPerStudent()
        {
            var client = await LoggedIn();
            Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/Reports/Index")).StatusCode);

            var answer = await client.GetAsync($"/Reports/DownloadMonthPdf?username=admin&activityType=All&categoryCode=All&reportInterval=0&fromDate={From}&toDate={To}");
            // The zip is named after the username, with one PDF entry per student.
            Assert.Equal("admin.zip", answer.Content.Headers.ContentDisposition.FileName);
            using var zip = new ZipArchive(await answer.Content.ReadAsStreamAsync());
            // Each entry is copied to memory first because PdfText takes a byte array.
            var pdfs = zip.Entries.ToDictionary(e => e.Name, e => { using var s = new MemoryStream(); e.Open().CopyTo(s); return ExportData.PdfText(s.ToArray()); });
            Assert.Equal(new[] { "0101901234.pdf", "0202921234.pdf", "0303931234.pdf" }, pdfs.Keys.Order());

            string aase = pdfs["0101901234.pdf"];
            Assert.Contains("Navn: Åse Ørsted", aase);
            Assert.Contains("Henviser: 101", aase);
            Assert.Contains("Kategori: DU\n", aase);
            // The day's line holds the date, then the figures in Danish decimal format, then the
            // student's reason.
            Assert.Contains($"{ExportData.Day:dd-MM-yyyy}\n3,00\n2,00\nTandlæge på Ærø", aase);
            Assert.Contains("Fraværende 66,67%", aase);
            // An empty Henviser field leaves its label directly followed by the next label.
            Assert.Contains("Henviser:\nKontaktperson:", pdfs["0202921234.pdf"]);
            Assert.Contains("Fraværende 0,00%", pdfs["0303931234.pdf"]);
        }
    }
}
