/*
 * Seeds three students linked to the admin user into the site's database, together with lessons,
 * absence records, a note, a grade and extended municipal access. The tests then download the
 * student exports as the admin and check their contents. ExportData.Day is three days before
 * today, and Period runs from eight days ago to today, so the seeded lessons always fall inside
 * the range asked for. PdfText pulls the strings shown by text operators out of an uncompressed
 * PDF, which lets the tests search it as text.
 */
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace EnterpriseApplications.Tests
{
    /// <summary>Three students of the user admin; Åse has lessons three days ago (sick, illegal, present), a grade and extended access.</summary>
    internal static class ExportData
    {
        /// <summary>
        /// This is computed once, when the class is first used, three days before the current date.
        /// </summary>
        public static readonly DateTime Day = DateTime.Today.AddDays(-3);

        /// <summary>Seeds the site's database once.</summary>
        public static void Seed(SqlServerFixture sql)
        {
            // Seed runs in every test-class constructor, so the row count of SLI guards against
            // inserting the same IDs twice.
            if (Convert.ToInt32(sql.Scalar("SELECT COUNT(*) FROM SLI")) > 0)
            {
                return;
            }
            // Each tuple holds ID, given name, surname, CPR and municipal code. Only 501 has a
            // municipal code, and the others store null.
            foreach (var (id, given, sur, cpr, municipal) in new[] { (501, "Åse", "Ørsted", "0101901234", "101"), (502, "Bo", "Æbelø", "0202921234", null), (503, "Carl", "Tom", "0303931234", null) })
            {
                // SLI_ID_Student is "S" plus the ID, for example "S501".
                sql.Execute("INSERT INTO SLI (ID, GivenName, SurName, SLI_ID_Student, CPR) VALUES (@p0, @p1, @p2, @p3, @p4)", id, given, sur, "S" + id, cpr);
                sql.Execute("INSERT INTO Students (SLI_ID, ActivityType, UserTypes_ID, Internship_MunicipalCode) VALUES (@p0, 'DU', 1, @p1)", id, municipal);
                // Every student is linked to the admin user. The outsider test in this class
                // relies on that link being missing for other users.
                sql.Execute("INSERT INTO PAP_Users_Xref_SLI (PAP_Users_ID, SLI_ID) SELECT ID, @p0 FROM PAP_Users WHERE UserName = 'admin'", id);
            }
            sql.Execute("INSERT INTO SkemaBrikkerAdminServers (SkemaBrikkerAdminServers_ID, TimeTableContentAndFormatSettings_ID, DefaultAbsenceCode) VALUES (1, 1, 0)");
            // The tuples are (lesson, student, status). Student 501 has lessons 1 to 3 with
            // statuses 6, 3 and 0, and student 502 has lesson 1 with status 4.
            foreach (var (lesson, student, status) in new[] { (1, 501, 6), (2, 501, 3), (3, 501, 0), (1, 502, 4) })
            {
                // Schedule entries are inserted only for 501. The 501 tuples come first, so lesson
                // 1 already exists when 502's registration points at it.
                if (student == 501)
                {
                    // A lesson starts Day plus 7 + lesson hours and lasts 45 minutes. Lesson 1
                    // runs 08.00 to 08.45 and lesson 2 runs 09.00 to 09.45, which is what the CSV
                    // shows. Activity and description are both "Hold n".
                    sql.Execute(@"INSERT INTO SkemaBrikkerNewEntries (SkemaBrikkerAdminServers_ID, SkemaBegivenhed_ID, Activity, ActivityType, ActivityDescription, RealStartDate, RealEndDate, RealStartDateTime, RealEndDateTime)
VALUES (1, @p0, @p1, 'DU', @p1, @p2, @p2, @p3, @p4)", lesson, "Hold " + lesson, Day, Day.AddHours(7 + lesson), Day.AddHours(7 + lesson).AddMinutes(45));
                }
                sql.Execute("INSERT INTO SkemaBrikker_Students (SkemaBrikkerAdminServers_ID, SkemaBegivenhed_ID, SLI_ID) VALUES (1, @p0, @p1)", lesson, student);
                sql.Execute("INSERT INTO Absence_Register (SkemaBrikkerAdminServers_ID, SkemaBegivenhed_ID, SLI_ID, autoregister, status) VALUES (1, @p0, @p1, 0, @p2)", lesson, student, status);
            }
            // The note is tied to 501's lesson 1, so it shows in the reason column of that
            // lesson's row.
            sql.Execute("INSERT INTO Absence_Notes (createtime, SLI_ID, note, notetype, SkemaBegivenhed_ID, SkemaBrikkerAdminServers_ID) VALUES (@p0, 501, 'Tandlæge på Ærø', 1, 1, 1)", Day);
            sql.Execute("INSERT INTO Grades (SLI_ID, GradeDate, Subject, GradeType, Grade) VALUES (501, @p0, 'Dansk', 'Standpunkt', '7')", Day);
            // The stored MunicipalCode is the text that the extended-access PDF must show.
            sql.Execute("INSERT INTO Absence_ExtendedMunicipalityAccess (SLI_ID, MunicipalCode, StartDate) VALUES (501, 'Kommune 101', @p0)", Day);
        }

        /// <summary>The text the PDF's pages show: the strings of its (uncompressed) text operators, one a line.</summary>
        public static string PdfText(byte[] pdf)
        {
            Assert.StartsWith("%PDF-", Encoding.ASCII.GetString(pdf, 0, 5));
            // The regex takes each parenthesised string before Tj, allowing backslash-escaped
            // characters inside. The replace then drops the backslash, so "(a\(b\)) Tj" becomes
            // "a(b)". Latin1 turns each byte into one character, and the strings are joined by
            // newlines, one per text item.
            return string.Join("\n", Regex.Matches(Encoding.Latin1.GetString(pdf), @"\(((?:[^()\\]|\\.)*)\) Tj").Select(m => Regex.Replace(m.Groups[1].Value, @"\\(.)", "$1")));
        }
    }

    public class ExportTests : IClassFixture<WebSiteFixture>
    {
        private readonly WebSiteFixture site;
        /// <summary>
        /// The query dates use MM-dd-yyyy while the exports print dd-MM-yyyy. The range starts five
        /// days before Day.
        /// </summary>
        private static readonly string Period = $"startTime={ExportData.Day.AddDays(-5):MM-dd-yyyy}&endTime={DateTime.Today:MM-dd-yyyy}";

        public ExportTests(WebSiteFixture site)
        {
            this.site = site;
            ExportData.Seed(site.Sql);
        }

        private Task<HttpClient> LoggedIn() => site.AdminClientAsync();

        [Fact]
        public async Task TheCsvHasAStatusForEveryCode()
        {
            var answer = await (await LoggedIn()).GetAsync($"/Student/DownloadCsv?SLI_ID=501&activityType=All&{Period}");
            Assert.Equal(HttpStatusCode.OK, answer.StatusCode);
            // The CSV is read as UTF-16 and split on Environment.NewLine. Empty entries are
            // dropped so that a trailing line break adds no line.
            string[] lines = Encoding.Unicode.GetString(await answer.Content.ReadAsByteArrayAsync()).Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal("\"Navn\";\"Status\";\"Dato\";\"Tid\";\"Årsag\";\"Note\";\"Hold\"", lines[0]);
            // The 09.00 lesson is listed before the 08.00 one, so rows come latest first. Status 3
            // of lesson 2 is shown as the illegal-absence text.
            Assert.Equal($"\"Åse Ørsted\";\"Ulovligt fravær\";\"{ExportData.Day:dd-MM-yyyy}\";\"09.00 - 09.45\";\"\";\"\";\"Hold 2\"", lines[1]);
            Assert.Equal($"\"Åse Ørsted\";\"Syg\";\"{ExportData.Day:dd-MM-yyyy}\";\"08.00 - 08.45\";\"Tandlæge på Ærø\";\"\";\"Hold 1\"", lines[2]);
            // The header plus two rows make three lines. Lesson 3, with status 0, gets no row.
            Assert.Equal(3, lines.Length);
        }

        [Fact]
        public async Task TheAbsencePdfHasTheRowsOrSaysThereAreNone()
        {
            var client = await LoggedIn();
            var answer = await client.GetAsync($"/Student/AbsenceEventsDownloadPdf?SLI_ID=501&filename=aase&activityType=All&{Period}");
            // The filename parameter "aase" becomes "aase-Events.pdf".
            Assert.Equal("aase-Events.pdf", answer.Content.Headers.ContentDisposition.FileName);
            string text = ExportData.PdfText(await answer.Content.ReadAsByteArrayAsync());
            Assert.Contains($"Fravær fra {ExportData.Day.AddDays(-5):dd-MM-yyyy} til {DateTime.Today:dd-MM-yyyy}", text);
            Assert.Contains("Tandlæge på Ærø", text);
            Assert.Contains("Ulovligt fravær", text);
            Assert.Contains("Åse Ørsted", text);

            // Student 503 has no absence rows, so the PDF shows the no-absence text and no other
            // student's name.
            string none = ExportData.PdfText(await client.GetByteArrayAsync($"/Student/AbsenceEventsDownloadPdf?SLI_ID=503&filename=carl&activityType=All&{Period}"));
            Assert.Contains("Intet fravær i perioden", none);
            Assert.DoesNotContain("Ørsted", none);
        }

        [Fact]
        public async Task TheGradesPdfHasTheGrades()
        {
            var answer = await (await LoggedIn()).GetAsync($"/Student/ModuleTestsDownloadPdf?SLI_ID=501&filename=aase&{Period}");
            Assert.Equal("application/pdf", answer.Content.Headers.ContentType.MediaType);
            string text = ExportData.PdfText(await answer.Content.ReadAsByteArrayAsync());
            Assert.Contains("Åse Ørsted", text);
            // The grade's cells come out as consecutive text items (date, subject, type, grade),
            // which PdfText joins with newlines.
            Assert.Contains($"{ExportData.Day:dd-MM-yyyy}\nDansk\nStandpunkt\n7", text);
        }

        [Fact]
        public async Task TheExtendedAccessPdfHasTheMunicipality()
        {
            var answer = await (await LoggedIn()).GetAsync("/Student/ExtendedMaDownloadPdf?SLI_ID=501&filename=aase");
            Assert.Equal("aase-ExtendedMA.pdf", answer.Content.Headers.ContentDisposition.FileName);
            Assert.Contains("Kommune\nKommune 101", ExportData.PdfText(await answer.Content.ReadAsByteArrayAsync()));

            // This client signs in as a user that Seed never linked to student 501, and the export
            // answers that user with a 500.
            var outsider = await site.OutsiderClientAsync("outsider");
            Assert.Equal(HttpStatusCode.InternalServerError, (await outsider.GetAsync("/Student/ExtendedMaDownloadPdf?SLI_ID=501&filename=aase")).StatusCode);
        }

        [Fact]
        public async Task TheAbsenceTableComesAsHtml()
        {
            // HtmlDecode turns entity-encoded letters into plain characters before the substring
            // checks.
            string html = WebUtility.HtmlDecode(await (await LoggedIn()).GetStringAsync($"/Student/AbsenceTableHtml?SLI_ID=501&activityType=All&{Period}"));
            Assert.Contains("<td>Tandlæge på Ærø</td>", html);
            Assert.Contains("<td>Ulovligt fravær</td>", html);
            Assert.Contains("<td>Syg</td>", html);
            // The answer is a table fragment, not a whole HTML document.
            Assert.DoesNotContain("<html", html);
        }
    }
}
