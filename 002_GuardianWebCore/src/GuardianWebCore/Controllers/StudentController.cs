/*
 * Serves one student's guardian pages: Index assembles the main view model, JSON actions feed the
 * pie chart, bar chart, day overview and timetable widgets, and download actions produce CSV and
 * PDF exports. The chart, export, timetable and note actions call CheckForAccess first; Read skips
 * it when SLI_ID is 0. Index does its own query instead, when another user's view is requested.
 * Absence data comes from the database through generators and passes through PopulateAbsence and
 * ConvertToAbsenceData into view models. PDF exports render a Razor partial to a string, wrap it
 * with WrapHtmlForPdf and import it, and the importer resolves linked style sheets through
 * OnLoadStyleSheetFromUri. A static cache shared by all requests holds most of the Index model
 * between calls.
 */
using System;
using System.Threading.Tasks;
using GuardianWebCore.Models;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Text;
using System.Collections.Generic;
using GuardianWebCore.Providers;
using System.Globalization;
using System.IO;
using System.Threading;
using GuardianWebCore.Utils;
using UMS.Data.Models.Absence;
using System.Linq;
using Kendo.Mvc.UI;
using TimeTableDLL;
using UMS.Data.Models.Absence.Students;
using Telerik.Documents.Flow.FormatProviders.Html;
using Telerik.Documents.Flow.FormatProviders.Pdf;
using UMS.Data.Controllers;
using Telerik.Documents.Flow.Model;
using Kendo.Mvc.Extensions;
using System.Net.Http;
using System.Data.Common;
using UMS.Common;
using System.Net.Http.Headers;
using GuardianWebCore.Models.Scheduler;
using UMS.Data.Models;
using UMS.Data.Controllers.Absence.Generators;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using UMS.Common.Absence;
using Microsoft.Extensions.Logging;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.ViewEngines;
using GuardianWebCore.ViewModels;
using Microsoft.AspNetCore.Mvc.ViewFeatures;

namespace GuardianWebCore.Controllers
{
    /// <summary>
    /// Every action requires an authenticated user; access to a particular student is decided
    /// inside the actions, by CheckForAccess or, in Index, by a grouping-code query.
    /// </summary>
    [Authorize]
    public class StudentController : Controller
    {
        /// <summary>
        /// Used only by RenderPartialViewToStringAsync to find the partial views whose HTML feeds
        /// the PDF exports and AbsenceTableHtml.
        /// </summary>
        private readonly ICompositeViewEngine _viewEngine;
        /// <summary>
        /// Static, so one instance is shared by every request and every controller instance for the
        /// application's lifetime; Index keys it by student, activity type and interval dates.
        /// </summary>
        private static readonly SimpleMemoryCache<StudentViewModel> StudentViewModel = new SimpleMemoryCache<StudentViewModel>();
        private readonly ILogger<StudentController> _logger;
        public StudentController(ICompositeViewEngine viewEngine, ILogger<StudentController> logger)
        {
            _viewEngine = viewEngine;
            _logger = logger;
        }
        // GET: Student
        public async Task<ActionResult> Index(int SLI_ID, string activityType, ReportIntervalEnum? reportInterval, string fromDate, string toDate, string otherUserName, string showingOptions = "0")
        {
            // The culture is set before any date parsing, because Convert.ToDateTime below reads
            // fromDate, toDate and the DateTime.Today.ToString defaults with it, so the default
            // strings round-trip in the format they were written in.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("da-DK");
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("da-DK");

            // Index works in this order: resolve the interval, check access when viewing through
            // another user, load the student, fill ViewBag, take the cached or new model, then
            // refresh comments and municipality access on it.
            try
            {
                ReportInterval customReportInterval;

                User thisUser = await SqlUtil.GetUser(this);

                // With otherUserName the page is built for that user's settings and student
                // lookup, while thisUser stays the signed-in identity used for the access query,
                // the logo and the language-centre flag.
                User user = (otherUserName == null ? thisUser : await SqlUtil.GetUser(this, otherUserName));

                ViewBag.User = user;
                ViewBag.OriginalUser = thisUser;

                // A missing interval falls back to the default configured for the viewed user's
                // website; the chart and overview actions fall back to OneMonth instead.
                ReportIntervalEnum localreportInterval = reportInterval ?? Settings.WebSettings[user.WebsiteID].ReportIntervalEnum;
               
                // Only filled in for CustomInterval; for any other type this object goes unused
                // and the interval comes from ResolveEnum.
                customReportInterval = new ReportInterval();

                if (localreportInterval == ReportIntervalEnum.CustomInterval)
                {
                    // With no fromDate the range starts one month before today, and with no toDate
                    // it ends today, so a custom request with neither date covers today minus one
                    // month through today.
                    customReportInterval.FromDate = Convert.ToDateTime(string.IsNullOrEmpty(fromDate) ? DateTime.Today.AddMonths(-1).ToString() : fromDate);
                    customReportInterval.ToDate = Convert.ToDateTime(string.IsNullOrEmpty(toDate) ? DateTime.Today.ToString() : toDate);
                    customReportInterval.Type = ReportIntervalEnum.CustomInterval;
                }

                var reportInterval2 = (localreportInterval == ReportIntervalEnum.CustomInterval ? customReportInterval : await WebsiteSettings.ResolveEnum((ReportIntervalEnum)localreportInterval, user.MobilePhone));

                // Viewing through another user's name requires that the signed-in user shares a
                // grouping code with one of the student's user links. No row means the
                // ArgumentException below is thrown, and the catch at the end logs it and rethrows
                // it.
                if (otherUserName != null)
                {
                    string sqlq =
                    @"
Select Top 1 1
From PAP_Users
Join PAP_Users_Xref_PAP_GroupingCodes On PAP_Users_Xref_PAP_GroupingCodes.PAP_Users_ID = PAP_Users.ID
Where
PAP_Users.ID = @PapUserID
And Exists (
	Select PAP_GroupingCodes_ID
	From PAP_Users_Xref_SLI
	Where
	(PAP_Users_Xref_SLI.PAP_GroupingCodes_ID = PAP_Users_Xref_PAP_GroupingCodes.PAP_GroupingCodes_ID)
	And (SLI_ID = @SLI_ID)
)
";
                    using (SqlConnection dbConnection = await SQLFunctions.Connect())
                    {
                        using (SqlCommand readCommand = new SqlCommand(sqlq, dbConnection))
                        {
                            readCommand.Parameters.AddWithValue("@PapUserID", thisUser.ID);
                            readCommand.Parameters.AddWithValue("@SLI_ID", SLI_ID);

                            using (var reader = readCommand.ExecuteReader())
                            {
                                if (!reader.HasRows)
                                {
                                    throw new ArgumentException("User = " + thisUser.Username + Environment.NewLine + "Requesting illegal student" + Environment.NewLine + "SLI ID = " + SLI_ID);
                                }
                            }
                        }
                    }
                }
                // The student is looked up as the viewed user, with the requested activity type
                // and the resolved interval.
                Student student = await StudentsProvider.GetStudentById(user, SLI_ID, activityType, reportInterval2);

                var activityTypes = await ActivityProvider.GetActivityTypesAsync();
                ViewBag.ActivityTypeList = activityTypes.OrderBy(p => p.ActivityType);
                // Null is shown as "All" in the view, but the original activityType, which may be
                // null, is what PopulateAbsence receives inside the cache factory.
                string selectedActivityType = activityType ?? "All";

                ViewBag.IntervalFromDate = reportInterval2.FromDate;
                // The end date is cut to midnight for display, while the start date is passed
                // through unchanged.
                ViewBag.IntervalToDate = reportInterval2.ToDate.Date;
                ViewBag.ReportInterval = (int)localreportInterval;
                ViewBag.SLI_ID = SLI_ID;

                ViewBag.SelectedActivityType = selectedActivityType;

                // Last-seen is only recorded when the signed-in user views the student as
                // themselves, not when looking through another user's name.
                if(string.IsNullOrWhiteSpace(otherUserName))
                {
                    await UpdateLastSeen(thisUser.ID, student.SLI_ID, thisUser.WebsiteID);
                }

                // Logo and the language-centre flag below come from the signed-in user's website,
                // not the viewed user's.
                ViewBag.Logo = Settings.WebSettings[thisUser.WebsiteID].LogoFileName;
                ViewBag.ShowingOptions = showingOptions;
                ViewBag.useDebug = false;

                // The key concatenates student id, activity type and both interval dates as text.
                // For example, student 42 with "All" gives "42All" followed by the two date
                // strings, so requests that agree on these four values get the same key.
                string key = student.SLI_ID + selectedActivityType + reportInterval2.FromDate.ToString() + reportInterval2.ToDate.ToString();
        
                // The factory loads absence lessons, grades, warning SMS entries and module tests.
                // When the signed-in user's website enables language-centre features, it also adds
                // the DU dates, the current module and the caseworker names.
                var mymodel = await StudentViewModel.GetOrCreate(key, 
                    async () => 
                    {
                        var studentModel = new StudentViewModel
                        {
                            Student = student,
                            Lessons = await PopulateAbsence(student.SLI_ID, reportInterval2, activityType),
                            Grades = await PopulateGrades(student.SLI_ID),
                            SmsEntries = await GetWarningSMSFromSLI(student.SLI_ID, reportInterval2),
                            ModuleTests = await LoadModuleTests(student.SLI_ID),
                            StartTime = reportInterval2.FromDate,
                            EndTime = reportInterval2.ToDate,
                            DefaultStartDate = reportInterval2.FromDate,
                            DefaultEndDate = reportInterval2.ToDate
                        };

                        if (Settings.WebSettings[thisUser.WebsiteID].LanguageCenterFeatures)
                        {
                            studentModel.DuRetDate = student.DURetEndDate;
                            studentModel.CurrentModule = student.CurrentModule;
                            studentModel.DuStartDate = student.DURetStartDate;
                            studentModel.CurrentCaseworker = await LoadCurrentCaseworker(student.SLI_ID);
                        }
            
                        return studentModel;
                    }
                );
                
                //Some parts of the model should be loaded every time, comments for instance.
                mymodel.Comments = await LoadGuardianComments(SLI_ID);

                //Can be worth optimizing.
                using (var dbConnection = await SQLFunctions.Connect())
                {
                    // Municipality access is read on every request and overwrites what the
                    // returned model held. A second connection then fills its module-test status
                    // only when the first call returned an object.
                    mymodel.ExtendedMunicipalityAccess = UMS.Data.Controllers.Absence.Generators.ExtendedMunicipalityAccessGenerator.
                        GetExtendedMunicipalityAccess(dbConnection, SLI_ID);
                }

                if (mymodel.ExtendedMunicipalityAccess != null)
                {
                    using (var dbConnection = await SQLFunctions.Connect())
                    {
                        mymodel.ExtendedMunicipalityAccess.DanishEducationModuleTestStatus = UMS.Data.Controllers.Absence.Generators.ExtendedMunicipalityAccessGenerator.
                            GetDanishEducationModuleTestStatus(dbConnection, SLI_ID);
                    }
                }

                // The header is the fixed prefix followed by the interval name; types that
                // GetStringFromReportIntervalType has no case for, such as CustomInterval, add an
                // empty name after the space.
                string AbsenceTableHeader = "Fravær " + GetStringFromReportIntervalType(reportInterval2.Type);

                //This is used by the export to PDF function to get the headline
                TempData["AbsenceTableHeader"] = AbsenceTableHeader;
                mymodel.Header = AbsenceTableHeader;

                return View(mymodel);
            }
            catch (Exception ex)
            {
                // Logged here and rethrown unchanged, so the framework's error handling still
                // receives the original exception, including the ArgumentException from the access
                // query.
                _logger.LogError(ex, "An error occurred while processing the request.");
                throw;
            }
        }
        /// <summary>
        /// Collects caseworker names from two sources, the student's internship contact and the
        /// users linked to the student, and UNION drops a name that appears in both. Each name is
        /// trimmed, blank ones are skipped and the rest are joined with ", ", so two rows give "X
        /// Y, Z W" and no rows give an empty string.
        /// </summary>
        private static async Task<string> LoadCurrentCaseworker(int SLI_ID)
        {
            var parameters = new List<SqlParameter>
            {
                 new SqlParameter("SLI_ID", SLI_ID),
            };

            string sql = @"
Select Internship_ContactName + ' ' + Internship_ContactSurName as CurrentCaseworker
From Students
Where SLI_ID = @SLI_ID
And Internship_ContactName is not null And Internship_ContactSurName is not null

Union

Select IsNull(GivenName, '') + ' ' + IsNull(SurName, '') as CurrentCaseworker
From PAP_Users
Join PAP_Users_Xref_SLI ON PAP_Users_Xref_SLI.PAP_Users_ID = PAP_Users.ID
Where SLI_ID = @SLI_ID
And GivenName is not null And SurName is not null
";
            DataSet df;

            using (var dbConnection = await SQLFunctions.Connect())
            {
                df = SqlHandler.ReadSqlDataset(dbConnection, sql, parameters);
            }

            return string.Join(", ", df.Tables[0].Rows.Cast<DataRow>()
            .Select(r => r["CurrentCaseworker"].ToString()?.Trim()).Where(v => !string.IsNullOrWhiteSpace(v)));
        }
        /// <summary>
        /// Runs the module-test query stored in resources, passing the configured time-zone offset
        /// string as UtcOffset, and maps each row through ReaderToModuleTest.
        /// </summary>
        private async Task<List<ModuleTest>> LoadModuleTests(int SLI_ID)
        {
            string sqlq = Properties.Resources.GetModuleTests;

            var parameters = new List<SqlParameter>
                {
                     new SqlParameter("UtcOffset", Settings.UserManagement.TimeZoneOffsetString),
                     new SqlParameter("SLI_ID", SLI_ID),
                };

            using (var dbConnection = await SQLFunctions.Connect())
            {
                return SqlHandler.ReadToModelList(dbConnection, sqlq, parameters
                 , ReaderToModuleTest);
            }
        }
        private ModuleTest ReaderToModuleTest(DataRow row)
        {
            ModuleTest moduleTest = new ModuleTest();

            moduleTest.ModuleName = row.SafeGetString("ActivityDisplayName");
            moduleTest.ModuleSubject = row.SafeGetString("ActivityDescription");
            // RealStartDateTime is cast directly, so a database NULL in that column makes the cast
            // throw; the two text columns go through SafeGetString instead.
            moduleTest.Date = (DateTime)row["RealStartDateTime"];

            return moduleTest;
        }
        /// <summary>
        /// Returns the student's warning log entries sent inside the interval, newest first, with
        /// the student's full name copied onto each entry.
        /// </summary>
        private static async Task<List<UMS.Data.Models.WarningReports.WarningReportEntry>> GetWarningSMSFromSLI(int SLI_ID, ReportInterval selectedReportInterval)
        {
            List<UMS.Data.Models.WarningReports.WarningReportEntry> LogEntries = new List<UMS.Data.Models.WarningReports.WarningReportEntry>();
            // The connection is opened before the try so that the finally block can release it
            // whether the query succeeds or throws.
            SqlConnection LocalSQLDBConnection = await SQLFunctions.Connect();

            //All data is sorted on sent date, in descending order (Newest on top).
            SqlCommand SQLCmd;
            try
            {
                string sqlq =
                    @"
Select Distinct Absence_Reports_WarningsLog.SentDate, Absence_Reports_WarningsLog.EntryID, SLI.GivenName + ' ' + SLI.SurName as FullName
From Absence_Reports_WarningsLog
Join SLI on Absence_Reports_WarningsLog.SLI_ID = SLI.ID
Where
SentDate Between @from AND @to
AND SLI_ID = @SLI_ID
Order By SentDate Desc
";

                SQLCmd = new SqlCommand(sqlq, LocalSQLDBConnection);

                SQLCmd.Parameters.AddWithValue("from", selectedReportInterval.FromDate);
                // The upper bound is midnight of the day after ToDate, so entries sent at any time
                // on the last day fall inside BETWEEN; a ToDate of a day at 00:00 therefore still
                // includes that whole day.
                SQLCmd.Parameters.AddWithValue("to", selectedReportInterval.ToDate.Date.AddDays(1));
                SQLCmd.Parameters.AddWithValue("SLI_ID", SLI_ID);

                using (SqlDataReader reader = await SQLCmd.ExecuteReaderAsync())
                {
                    while (reader.Read())
                    {
                        // SentDate is unboxed as DateTimeOffset, so the column must hold that type
                        // or the cast throws.
                        LogEntries.Add(new UMS.Data.Models.WarningReports.WarningReportEntry
                        {
                            SLI_ID = SLI_ID,
                            FullName = reader["FullName"].ToString(),
                            SentDate = (DateTimeOffset)reader["SentDate"],
                            //set the enum value with the id from database -> good/smooth implementation
                            EntryID = (UMS.Common.SMS.AbsenceWarningReportEntryID)reader["EntryID"]
                        });
                    }

                    reader.Close();

                    return LogEntries;
                }
            }
            finally
            {
                if (LocalSQLDBConnection != null)
                {
                    // Always explicitly close the connection, no matter what happens in application
                    LocalSQLDBConnection.Dispose();
                }
            }
        }
        /// <summary>
        /// Stamps the user-student link with the database server's current time. It does nothing on
        /// websites without language-centre features, and when no link row exists the update simply
        /// matches nothing.
        /// </summary>
        static async Task UpdateLastSeen( int PapUserID, int SLI_ID, int WebsiteID)
        {
            if(Settings.WebSettings[WebsiteID].LanguageCenterFeatures)
            {
                string sqlq =
                @"
UPDATE PAP_Users_Xref_SLI set LastSeen = GetDate() 
where
PAP_Users_ID = @PapUserID
And SLI_ID =  @SLI_ID
";

                using (var LocalSQLDBConnection = await SQLFunctions.Connect())
                {
                    using (SqlCommand cmd = new SqlCommand(sqlq, LocalSQLDBConnection))
                    {
                        cmd.Parameters.AddWithValue("@PapUserID", PapUserID);
                        cmd.Parameters.AddWithValue("@SLI_ID", SLI_ID);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>Throws, as Index does, when the signed-in user may not see the student.</summary>
        private async Task CheckForAccess(int SLI_ID)
        {
            User user = await SqlUtil.GetUser(this);
            // Only whether a student comes back matters here, so the lookup uses a single-day
            // interval of today.
            if (await StudentsProvider.GetStudentById(user, SLI_ID, null, new ReportInterval { FromDate = DateTime.Today, ToDate = DateTime.Today }) == null)
            {
                throw new ArgumentException("User = " + user.Username + Environment.NewLine + "Requesting illegal student" + Environment.NewLine + "SLI ID = " + SLI_ID);
            }
        }

        [HttpGet]
        public async Task<ActionResult> PieChartData(int SLI_ID, string activityType, ReportIntervalEnum? reportInterval, string fromDate, string toDate)
        {
            await CheckForAccess(SLI_ID);
            // The access check parses no dates, so setting the culture after it still precedes
            // every Convert.ToDateTime call below.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("da-DK");
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("da-DK");

            // Unlike Index, a missing interval means OneMonth here rather than the website
            // default.
            if (reportInterval == null) { reportInterval = ReportIntervalEnum.OneMonth; }

            User user = await SqlUtil.GetUser(this);

            var customReportInterval = new ReportInterval();

            if (reportInterval == ReportIntervalEnum.CustomInterval)
            {
                customReportInterval.FromDate = Convert.ToDateTime(string.IsNullOrEmpty(fromDate) ? DateTime.Today.AddMonths(-1).ToString() : fromDate);
                customReportInterval.ToDate = Convert.ToDateTime(string.IsNullOrEmpty(toDate) ? DateTime.Today.ToString() : toDate);
                customReportInterval.Type = ReportIntervalEnum.CustomInterval;
            }

            var _reportInterval = (reportInterval == ReportIntervalEnum.CustomInterval ? customReportInterval : await WebsiteSettings.ResolveEnum((ReportIntervalEnum)reportInterval, user.MobilePhone));
            var settings = Settings.WebSettings[user.WebsiteID];
            // Starts from the website's configured SQL fragment, and
            // InjectActivityTypeFilterInline adds the activity-type filter before the generator
            // uses it.
            string injectedSql = settings.SQLSentence;
            injectedSql = StudentsProvider.InjectActivityTypeFilterInline(injectedSql, activityType);

            using (var dbConnection = await SQLFunctions.Connect())
            {
                var studentAbsence = StudentAbsenceGenerator.GenerateStudentAbsence
                    (dbConnection, SLI_ID, _reportInterval.FromDate, _reportInterval.ToDate, injectedSql);

                var absenceColors = GetAbsenceColors();
                var labels = GetLabels();
                var showLabels = GetShowLabels(settings);

                // When the generator returns null, the response leaves out pieChartData but still
                // carries colours, labels and visibility flags.
                if (studentAbsence != null)
                {
                    var piechartData = new PieChartDataProps()
                    {
                        Total = studentAbsence.TotalMinutes,
                        Illegal = studentAbsence.Illegal,
                        Late = studentAbsence.Late,
                        Legal = studentAbsence.Legal,
                        Present = studentAbsence.Present
                    };

                    return Json(new { pieChartData = piechartData, absenceColors = absenceColors, labels = labels, showLabels = showLabels, rotationIsLeft = true, heightOfTotalString = 45.0 });
                }
                else
                {
                    return Json(new { absenceColors = absenceColors, labels = labels, showLabels = showLabels, rotationIsLeft = true, heightOfTotalString = 45.0 });
                }
            }            
        }
        /// <summary>
        /// Builds a semicolon-separated file of the student's absence lessons for the given dates,
        /// defaulting to today minus one month through today. It has one header row and then one
        /// row per lesson in PopulateAbsence order, newest first.
        /// </summary>
        public async Task<FileResult> DownloadCsv(int SLI_ID, DateTime? startTime, DateTime? endTime, string activityType)
        {
            await CheckForAccess(SLI_ID);
            var customReportInterval = new ReportInterval
            {
                FromDate = startTime ?? DateTime.Today.AddMonths(-1),
                ToDate = endTime ?? DateTime.Today,
                Type = ReportIntervalEnum.CustomInterval
            };

            var student = await StudentsProvider.GetStudentInfo(SLI_ID);
            var absences = await PopulateAbsence(SLI_ID, customReportInterval, activityType);

            StringBuilder csv = new StringBuilder();
            string csvDelimiter = ";";

            append_value("Navn");
            append_value("Status");
            append_value("Dato");
            append_value("Tid");
            append_value("Årsag");
            append_value("Note");
            append_valueNewLine("Hold");

            // Each row writes the same seven columns in the header's order, with the student's
            // full name repeated on every row.
            foreach (GuardianWebCore.Models.AbsenceData absenceData in absences)
            {
                append_value(student.FullName);
                // AbsenceData keeps the status as an int, so it is cast back to AbsenceCodes to
                // look up its label.
                append_value(SqlUtil.GetAbsenceCodesLabel((AbsenceCodes)absenceData.Status));
                append_value(absenceData.Dato);
                append_value(absenceData.Time);
                append_value(absenceData.ReasonText);
                append_value(absenceData.Note);
                append_valueNewLine(absenceData.ActivityDescription);
            }

            // Encoding.Unicode gives UTF-16 little-endian bytes, and GetBytes writes no byte-order
            // mark; the file is named after the student id, for example 42.csv.
            return File(Encoding.Unicode.GetBytes((csv.ToString())), "text/plain", SLI_ID.ToString() + ".csv");

            // Wraps the value in double quotes with inner quotes doubled, then appends the
            // delimiter, so a"b is written as "a""b"; and null becomes "";
            StringBuilder append_value(string value)
            {
                return csv.Append($"\"{value?.Replace("\"", "\"\"")}\"").Append(csvDelimiter);
            }

            // Same quoting as append_value, but it ends the row with a line break instead of a
            // delimiter, so it is only used for the last column.
            StringBuilder append_valueNewLine(string value)
            {
                return csv.Append($"\"{value?.Replace("\"", "\"\"")}\"").AppendLine();
            }
        }
        /// <summary>Generate i PDF med fragværsskema</summary>
        public async Task<FileResult> AbsenceEventsDownloadPdf(int SLI_ID, string filename, DateTime? startTime, DateTime? endTime, string activityType)
        {
            await CheckForAccess(SLI_ID);
            HtmlFormatProvider htmlProvider = new HtmlFormatProvider();
            // Subscribing before Import lets the importer resolve the two link elements that
            // WrapHtmlForPdf adds, through OnLoadStyleSheetFromUri.
            htmlProvider.ImportSettings.LoadStyleSheetFromUri += OnLoadStyleSheetFromUri;

            PdfFormatProvider pdfPRovider = new PdfFormatProvider();

            //First, get the TableHtml.
            string htmlBody = await RenderAbsenceTableToHtml(SLI_ID, startTime, endTime, true, activityType);

            // Passing true adds the style that fixes the first cell of each table row at 5px.
            string finalContent = WrapHtmlForPdf(htmlBody, true);

            // The import here is given five seconds and the export below fifteen.
            RadFlowDocument importedDocument = htmlProvider.Import(finalContent, TimeSpan.FromSeconds(5.0));

            // Each section becomes landscape A4 with 40-unit margins on every side. The A4 size is
            // fetched and its width and height are swapped, so the page is wider than it is tall.
            foreach (var section in importedDocument.Sections)
            {
                section.PageOrientation = Telerik.Documents.Model.PageOrientation.Landscape;
                section.PageMargins = new Telerik.Documents.Primitives.Padding(40, 40, 40, 40);
                Telerik.Documents.Primitives.Size pageSize = Telerik.Documents.Model.PaperTypeConverter.ToSize(Telerik.Documents.Model.PaperTypes.A4);
                section.PageSize = new Telerik.Documents.Primitives.Size(pageSize.Height, pageSize.Width);
            }

            byte[] renderedPdf = pdfPRovider.Export(importedDocument, TimeSpan.FromSeconds(15));

            return File(renderedPdf, "application/pdf", filename + "-Events.pdf");
        }

        /// <summary>
        /// Produces a PDF of the student's grades table with the imported page settings left as
        /// they are. startTime, endTime and activityType reach only the student lookup, because
        /// grades are loaded without a date filter.
        /// </summary>
        public async Task<FileResult> ModuleTestsDownloadPdf(int SLI_ID, string filename, DateTime? startTime, DateTime? endTime, string activityType)
        {
            await CheckForAccess(SLI_ID);
            HtmlFormatProvider htmlProvider = new HtmlFormatProvider();
            htmlProvider.ImportSettings.LoadStyleSheetFromUri += OnLoadStyleSheetFromUri;

            PdfFormatProvider pdfPRovider = new PdfFormatProvider();

            //First, get the TableHtml.
            string htmlBody = await RenderModuleTestsTableToHtml(SLI_ID, startTime, endTime, activityType);

            string finalContent = WrapHtmlForPdf(htmlBody, false);

            RadFlowDocument importedDocument = htmlProvider.Import(finalContent, TimeSpan.FromSeconds(15));
            byte[] renderedPdf = pdfPRovider.Export(importedDocument, TimeSpan.FromSeconds(5));

            return File(renderedPdf, "application/pdf", filename + "-ModulTest.pdf");
        }

        /// <summary>
        /// Produces a PDF of the student's extended municipality access data through the
        /// _ExtendedMA partial; no date range takes part.
        /// </summary>
        public async Task<FileResult> ExtendedMaDownloadPdf(int SLI_ID, string filename)
        {
            await CheckForAccess(SLI_ID);
            HtmlFormatProvider htmlProvider = new HtmlFormatProvider();
            htmlProvider.ImportSettings.LoadStyleSheetFromUri += OnLoadStyleSheetFromUri;

            PdfFormatProvider pdfPRovider = new PdfFormatProvider();

            //First, get the TableHtml.
            string htmlBody = await RenderExtendedMaTableToHtml(SLI_ID);

            string finalContent = WrapHtmlForPdf(htmlBody, false);

            RadFlowDocument importedDocument = htmlProvider.Import(finalContent, TimeSpan.FromSeconds(15));
            byte[] renderedPdf = pdfPRovider.Export(importedDocument, TimeSpan.FromSeconds(5));

            return File(renderedPdf, "application/pdf", filename + "-ExtendedMA.pdf");
        }

        /// <summary>
        /// Resolves style sheet links met during HTML import. URIs starting with http are
        /// downloaded, and other URIs are mapped onto files under wwwroot/css. When nothing
        /// non-blank is found, SetStyleSheetContent is not called and the import goes on without
        /// that sheet.
        /// </summary>
        private void OnLoadStyleSheetFromUri(object sender, LoadStyleSheetFromUriEventArgs eventArgs)
        {
            string styles = "";
            if (eventArgs.Uri.StartsWith("http", StringComparison.OrdinalIgnoreCase))
            {
                // The importer reads the style sheet as the event returns: fetch it before returning, and export without it when it can't be had.
                try
                {
                    // A new client is made for each call with a five-second timeout. A timeout
                    // arrives as TaskCanceledException and is caught below, while a non-success
                    // status just leaves styles empty without logging.
                    using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(5) })
                    {
                        using (HttpResponseMessage result = client.GetAsync(eventArgs.Uri).GetAwaiter().GetResult())
                        {
                            if (result.IsSuccessStatusCode)
                            {
                                styles = result.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                            }
                        }
                    }
                }
                catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException)
                {
                    _logger.LogWarning("Could not load the style sheet {uri}: {message}", eventArgs.Uri, ex.Message);
                }
            }
            else
            {
                string filePath = AppDomain.CurrentDomain.BaseDirectory;

                //eventArgs.Uri is i.e /Content/style.css
                string stylepath = eventArgs.Uri.ToLower().Replace("/content/", "wwwroot/css/");
                // The whole URI is lower-cased before the replace, so "/Content/style.css" maps to
                // "wwwroot/css/style.css" and the file is looked up in lower case. For a URI
                // outside /content/, only the leading slash is trimmed, so Path.Combine treats it
                // as relative rather than rooted.
                string path = Path.Combine(filePath, stylepath.TrimStart('/'));

                if (System.IO.File.Exists(path))
                {
                    styles = System.IO.File.ReadAllText(path);
                }
                else
                {
                    // When the file is not under the base directory, the same mapping is tried one
                    // directory up, with a backslash separator appended to the base path.
                    _logger.LogError("Did not find any path: {filePath}", path);
                    //This is ugly hack anyway... What is BaseDirectory on production I wonder....
                    filePath = AppDomain.CurrentDomain.BaseDirectory + "..\\";

                    //eventArgs.Uri is i.e /Content/style.css
                    stylepath = eventArgs.Uri.ToLower().Replace("/content/", "wwwroot/css/");
                    path = Path.Combine(filePath, stylepath.TrimStart('/'));

                    if (System.IO.File.Exists(path))
                    {
                        styles = System.IO.File.ReadAllText(path);
                    }
                    else
                    {
                        _logger.LogError("Did not find any path: {filePath}", path);
                    }
                }
            }
            // Only non-blank content is handed to the importer.
            if (!string.IsNullOrWhiteSpace(styles))
            {
                eventArgs.SetStyleSheetContent(styles);
            }
        }
        /// <summary>
        /// Shared by the events PDF, which passes includeName true, and AbsenceTableHtml, which
        /// passes false. It loads lessons for the dates, defaulting to today minus one month
        /// through today, plus the student, then renders the _AbsenceTable partial.
        /// </summary>
        private async Task<string> RenderAbsenceTableToHtml(int SLI_ID, DateTime? startTime, DateTime? endTime, bool includeName, string activityType)
        {
            User user = await SqlUtil.GetUser(this);

            var customReportInterval = new ReportInterval
            {
                FromDate = startTime ?? DateTime.Today.AddMonths(-1),
                ToDate = endTime ?? DateTime.Today,
                Type = ReportIntervalEnum.CustomInterval
            };

            List<GuardianWebCore.Models.AbsenceData> Lessons = await PopulateAbsence(System.Convert.ToInt32(SLI_ID), customReportInterval, activityType);

            var moduleTestOrGradesViewModel = new AbsenceTableViewModel()
            {
                Lessons = Lessons,
                Student = await StudentsProvider.GetStudentById(user, SLI_ID, activityType, customReportInterval),
                IncludeName = includeName
            };

            // A header, together with its TempData copy, is set only when both dates are supplied;
            // otherwise the table renders without one. Dates print as day-month-year.
            if (startTime != null && endTime != null)
            {
                string AbsenceTableHeader = "Fravær fra " + startTime?.ToString("dd-MM-yyyy") + " til " + endTime?.ToString("dd-MM-yyyy");

                //This is used by the export to PDF function to get the headline
                TempData["AbsenceTableHeader"] = AbsenceTableHeader;
                moduleTestOrGradesViewModel.Header = AbsenceTableHeader;
            }

            string htmlBody = await RenderPartialViewToStringAsync("_AbsenceTable", moduleTestOrGradesViewModel);

            return htmlBody;
        }
        /// <summary>
        /// The dates affect only the student lookup; grades come from PopulateGrades without any
        /// date range.
        /// </summary>
        private async Task<string> RenderModuleTestsTableToHtml(int SLI_ID, DateTime? startTime, DateTime? endTime, string activityType)
        {
            User user = await SqlUtil.GetUser(this);

            var customReportInterval = new ReportInterval
            {
                FromDate = startTime ?? DateTime.Today.AddMonths(-1),
                ToDate = endTime ?? DateTime.Today,
                Type = ReportIntervalEnum.CustomInterval
            };

            var moduleTestOrGradesViewModel = new ModuleTestOrGradesViewModel()
            {
                Grades = await PopulateGrades(SLI_ID),
                Student = await StudentsProvider.GetStudentById(user, SLI_ID, activityType, customReportInterval)
            };

            string htmlBody = await RenderPartialViewToStringAsync("_ModuleTestsOrGradesTable", moduleTestOrGradesViewModel);

            return htmlBody;
        }
        /// <summary>
        /// Reads municipality access and then its module-test status on two separate connections,
        /// and renders the _ExtendedMA partial with the result as its model.
        /// </summary>
        private async Task<string> RenderExtendedMaTableToHtml(int SLI_ID)
        {
            UMS.Data.Models.Absence.ExtendedMunicipalityAccess.ExtendedMunicipalityAccess extendedMunicipalityAccess;

            using (var dbConnection = await SQLFunctions.Connect())
            {
                extendedMunicipalityAccess = UMS.Data.Controllers.Absence.Generators.ExtendedMunicipalityAccessGenerator.
                    GetExtendedMunicipalityAccess(dbConnection, SLI_ID);
            }

            using (var dbConnection = await SQLFunctions.Connect())
            {
                extendedMunicipalityAccess.DanishEducationModuleTestStatus = UMS.Data.Controllers.Absence.Generators.ExtendedMunicipalityAccessGenerator.
                    GetDanishEducationModuleTestStatus(dbConnection, SLI_ID);
            }

            string htmlBody = await RenderPartialViewToStringAsync("_ExtendedMA", extendedMunicipalityAccess);

            return htmlBody;
        }
        /// <summary>
        /// Maps an interval type to the text used in the Index header; types without a case, such
        /// as OneMonth and CustomInterval, return an empty string.
        /// </summary>
        public string GetStringFromReportIntervalType(ReportIntervalEnum _myInterval)
        {
            string reportNameToReturn = "";
            switch (_myInterval)
            {
                case ReportIntervalEnum.Last30Days:
                    reportNameToReturn = "sidste 30 dage";
                    break;
                case ReportIntervalEnum.ThisMonth:
                    reportNameToReturn = "denne måned";
                    break;
                case ReportIntervalEnum.PreviousMonth:
                    reportNameToReturn = "sidste måned";
                    break;
                case ReportIntervalEnum.AllTime:
                    reportNameToReturn = "alt";
                    break;
                case ReportIntervalEnum.LastWeeks:
                    reportNameToReturn = "sidste 8 uger";
                    break;
                case ReportIntervalEnum.Last7Days:
                    reportNameToReturn = "sidste 7 dage";
                    break;
            }

            return reportNameToReturn;
        }
        /// <summary>
        /// Renders a view found by name into a string with the current controller context, ViewData
        /// and TempData. An empty name falls back to the current action's name. isMainPage false
        /// makes FindView search for a non-main page.
        /// </summary>
        protected async Task<string> RenderPartialViewToStringAsync(string viewName, object model)
        {
            if (string.IsNullOrEmpty(viewName))
            {
                viewName = ControllerContext.ActionDescriptor.ActionName;
            }
            // The model goes into the controller's own ViewData, so each call replaces the model
            // set by the previous one.
            ViewData.Model = model;

            using (var sw = new StringWriter())
            {
                ViewEngineResult viewResult = _viewEngine.FindView(ControllerContext, viewName, isMainPage: false);
                ViewContext viewContext = new ViewContext(
                    ControllerContext,
                    viewResult.View,
                    ViewData,
                    TempData,
                    sw,
                    new HtmlHelperOptions()
                );

                await viewResult.View.RenderAsync(viewContext);
                return sw.GetStringBuilder().ToString();
            }
        }
        /// <summary>
        /// Wraps rendered HTML in a page for PDF import, with small fixed font sizes, tight table
        /// spacing and a white background. It also adds two linked style sheets that the importer
        /// later resolves through OnLoadStyleSheetFromUri. htmlBody is an object, and the
        /// concatenation below uses its ToString.
        /// </summary>
        private static string WrapHtmlForPdf(object htmlBody, bool manipulateTable)
        {
            string head = @"
                <meta charset = 'utf-8' />
                <meta http - equiv = 'X-UA-Compatible' content = 'IE=edge' />  
                <meta name = 'viewport' content = 'width=device-width, initial-scale=1' />
                <style>
                    html {
                        font-size:8px !important;
                    }

                    body {
                        font-size:8px !important;
                        background-color:white !important;
                    }

                    table {
                      border-spacing: 1px !important;
                    }

                    th, td {
                      padding: 1px !important;
                    }

                    h1 {
                        font-size:12px !important;
                    }

                    h4 {
                        font-size:10px !important;
                    }
                </style>
                <link href='https://maxcdn.bootstrapcdn.com/bootstrap/3.3.7/css/bootstrap.min.css' rel='stylesheet' integrity='sha384-BVYiiSIFeK1dGmJRAkycuHAHRg32OmUcww7on3RYdg4Va+PmSTsz/K68vbdEjh4u' crossorigin='anonymous' />
                <link href='/Content/style.css' rel='stylesheet' />
                ";
            
            // Only the absence-events export passes true; the module-test and municipality exports
            // pass false.
            if(manipulateTable)
            {
                head += "<style>table tr td:first-child { width: 5px !important;}</style>";
            }
            
            string html = "<html><head>" + head + "</head><body style='background-color:white !important;font-size:8px !important;'>"
                                + htmlBody + "</body>";

            return html;
        }
        /// <summary>
        /// Returns the same absence table HTML as the events PDF, but with includeName false and
        /// after the same access check.
        /// </summary>
        public async Task<ActionResult> AbsenceTableHtml(int SLI_ID, DateTime? startTime, DateTime? endTime, string activityType)
        {
            await CheckForAccess(SLI_ID);
            string htmlResult = await RenderAbsenceTableToHtml(SLI_ID, startTime, endTime, false, activityType);

            return Content(htmlResult);
        }
        /// <summary>
        /// Legend labels for the four statuses, always in Danish whatever the user's settings.
        /// </summary>
        private static Labels GetLabels()
        {
            Labels labels = new Labels
            {
                PresentLabel = GuardianWebCore.Providers.LanguageHelper.GetAbsenceStatusName(AbsenceCodes.Present, LanguageTypes.Danish_Denmark),
                LateLabel = GuardianWebCore.Providers.LanguageHelper.GetAbsenceStatusName(AbsenceCodes.Late, LanguageTypes.Danish_Denmark),
                LegalLabel = GuardianWebCore.Providers.LanguageHelper.GetAbsenceStatusName(AbsenceCodes.Legal, LanguageTypes.Danish_Denmark),
                IllegalLabel = GuardianWebCore.Providers.LanguageHelper.GetAbsenceStatusName(AbsenceCodes.Illegal, LanguageTypes.Danish_Denmark)
            };
            return labels;
        }
        /// <summary>
        /// Copies the website's visibility flags for legal, illegal and late absence; there is no
        /// flag for present.
        /// </summary>
        private static ShowLabels GetShowLabels(WebsiteSettings settings)
        {
            var showLabels = new ShowLabels
            {
                AbsenceShowLegal = settings.AbsenceShowLegal,
                AbsenceShowIllegal = settings.AbsenceShowIllegal,
                AbsenceShowLate = settings.AbsenceShowLate
            };
            return showLabels;
        }
        /// <summary>
        /// Reads the configured colour list by position: index 0 is attended, 1 too late, 2
        /// approved and 3 illegal absence. The list therefore needs at least four entries, or the
        /// indexing throws.
        /// </summary>
        private static AbsenceColors GetAbsenceColors()
        {
            var lstColors = Settings.AbsenceSettings.AbsenceColors;
            var absenceColors = new AbsenceColors
            {
                AttendedColor = lstColors[0].htmlcolour,
                TooLateColor = lstColors[1].htmlcolour,
                IllegalAbsenceColor = lstColors[3].htmlcolour,
                ApprovedAbsenceColor = lstColors[2].htmlcolour
            };
            return absenceColors;
        }
        [HttpGet]
        public async Task<ActionResult> BarChartData(int SLI_ID, string activityType, ReportIntervalEnum? reportInterval, string fromDate, string toDate)
        {
            await CheckForAccess(SLI_ID);
            Thread.CurrentThread.CurrentCulture = new CultureInfo("da-DK");
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("da-DK");

            // As in PieChartData, a missing interval means OneMonth rather than the website
            // default.
            if (reportInterval == null) { reportInterval = ReportIntervalEnum.OneMonth; }

            User user = await SqlUtil.GetUser(this);

            var customReportInterval = new ReportInterval();

            if (reportInterval == ReportIntervalEnum.CustomInterval)
            {
                customReportInterval.FromDate = Convert.ToDateTime(string.IsNullOrEmpty(fromDate) ? DateTime.Today.AddMonths(-1).ToString() : fromDate);
                customReportInterval.ToDate = Convert.ToDateTime(string.IsNullOrEmpty(toDate) ? DateTime.Today.ToString() : toDate);
                customReportInterval.Type = ReportIntervalEnum.CustomInterval;
            }

            var _reportInterval = (reportInterval == ReportIntervalEnum.CustomInterval ? customReportInterval : await WebsiteSettings.ResolveEnum((ReportIntervalEnum)reportInterval, user.MobilePhone));

            var settings = Settings.WebSettings[user.WebsiteID];
            string injectedSql = settings.SQLSentence;
            injectedSql = StudentsProvider.InjectActivityTypeFilterInline(injectedSql, activityType);

            using (var dbConnection = await SQLFunctions.Connect())
            {
                var studentAbsence = BarChartGenerator.GenerateStudentBarChart
                    (dbConnection, SLI_ID, _reportInterval.FromDate, _reportInterval.ToDate, injectedSql);

                var absenceColors = GetAbsenceColors();
                var labels = GetLabels();
                var showLabels = GetShowLabels(settings);

                // Unlike PieChartData, the result is returned even when the generator gives null,
                // and searchedTime adds the interval start.
                return Json(new { barChartResult = studentAbsence, absenceColors = absenceColors, labels = labels, showLabels = showLabels, searchedTime = _reportInterval.FromDate, rotationIsLeft = true, heightOfTotalString = 45 });
            }
        }
        /// <summary>
        /// Turns one absence event into a display row. It picks the row colour from the status,
        /// writes the date as day-month-year and writes the time as start and end in the current
        /// culture's short time format. GetAbsenceColors is read again for each event.
        /// </summary>
        public GuardianWebCore.Models.AbsenceData ConvertToAbsenceData(AbsenceEvent input)
        {
            var _absenceColors = GetAbsenceColors();

            string bakgrund;
            switch (input.Status)
            {
                case AbsenceCodes.Present:
                    bakgrund = _absenceColors.AttendedColor;
                    break;
                case AbsenceCodes.Late:
                    bakgrund = _absenceColors.TooLateColor;
                    break;
                case AbsenceCodes.Legal:
                    bakgrund = _absenceColors.ApprovedAbsenceColor;
                    break;
                case AbsenceCodes.Illegal:
                    bakgrund = _absenceColors.IllegalAbsenceColor;
                    break;
                default:
                    // Statuses other than the four listed get an empty colour string.
                    bakgrund = "";
                    break;
            }

            // Note is blanked for events whose NoteType is 3, while AdminNote is always copied;
            // Status is stored as the enum's int value.
            return new GuardianWebCore.Models.AbsenceData
            {
                Dato = input.StartDate.ToString("dd-MM-yyyy"),
                Time = input.StartTime.ToShortTimeString() + " - " + input.EndTime.ToShortTimeString(),
                LektionsNr = input.LessonNumber,
                Skemabegivenhed_id = input.EventId,
                Skemabrikkeradminservers_id = input.ServerId,
                Status = (int)input.Status,
                Owner = input.NoteOwner,
                ActivityDescription = input.ActivityDescription,
                ActivityDisplayName = input.ActivityDisplayName,
                ReasonText = input.StudentReason,
                Note = input.NoteType == 3 ? "" : input.Note,
                AdminNote = input.AdminNote,
                AbsenceInMinutes = input.MinutesAbsence,
                AbsenceColor = bakgrund,
                ReasonMaxreceivetimestamp = input.ReasonMaxreceivetimestamp
            };
        }

        /// <summary>
        /// Loads the student's registered absence events for the interval, using the website's SQL
        /// fragment with the activity-type filter. The events are sorted newest first by start time
        /// and converted through ConvertToAbsenceData. Index, DownloadCsv and
        /// RenderAbsenceTableToHtml all use it.
        /// </summary>
        public async Task<List<GuardianWebCore.Models.AbsenceData>> PopulateAbsence(int SLI_ID, ReportInterval reportInterval, string activityType)
        {
            User user = await SqlUtil.GetUser(this);

            WebsiteSettings settings = Settings.WebSettings[user.WebsiteID];

            var usedStartTime = reportInterval.FromDate;

            var usedEndTime = reportInterval.ToDate;

            string injectedSql = settings.SQLSentence;
            injectedSql = StudentsProvider.InjectActivityTypeFilterInline(injectedSql, activityType);

            IEnumerable<GuardianWebCore.Models.AbsenceData> convertedEvents;
            using (var dbConnection = await SQLFunctions.Connect())
            {
                var events = RegisteredAbsenceGenerator.GenerateStudentRegisteredAbsence(dbConnection, SLI_ID, usedStartTime, usedEndTime, false, injectedSql, true, false);
                
                convertedEvents = events.OrderByDescending(x => x.StartTime).Select(
                    i => ConvertToAbsenceData(i));
            }

            return convertedEvents.ToList();
        }

        /// <summary>
        /// Reads every grade from a fixed early date up to the current time, so no report interval
        /// limits the result.
        /// </summary>
        public async Task<List<UMS.Data.Models.Absence.Grades>> PopulateGrades(int SLI_ID)
        {
            var _minDate = new DateTime(1900, 1, 1);
            var _maxDate = DateTime.Now;

            List<UMS.Data.Models.Absence.Grades> gradesResult;
            using (var dbConnection = await SQLFunctions.Connect())
            {
                gradesResult = GradesGenerator.GenerateGrades(dbConnection, SLI_ID, _minDate, _maxDate).ToList();
            }

            return gradesResult.ToList();
        }

        /// <summary>
        /// Reads the studnets time table.
        /// </summary>
        public virtual async Task<JsonResult> Read([DataSourceRequest] DataSourceRequest request, int SLI_ID, string activityType)
        {
            // An id of 0 returns an empty result at once, before the access check runs.
            if(SLI_ID == 0)
            {
                return Json(new List<TimetableItemWrapper>().ToDataSourceResult(request));
            }
            await CheckForAccess(SLI_ID);

            // The student filter is handed to the timetable library as SQL text in SQLCriteria;
            // SLI_ID is an int, so it is written as plain digits.
            string sql = $"SkemaBrikker_Students.SLI_ID = {SLI_ID}";

            // Handle filter for certain work type
            if (!string.IsNullOrWhiteSpace(activityType) && !activityType.Equals("all", StringComparison.OrdinalIgnoreCase))
            {
                sql += @"
AND SkemaBrikkerNewEntries.ActivityType IN ('" + activityType.Replace("'", "''") + @"', 'Ludus ModuleTest')
";
            }

            UMS.Data.Models.TimetableItem[] result;
            TimeTableDLL.ControlOptions timetableOptions = new ControlOptions()
            {
                SQLCriteria = sql,
                ObjectType = ObjectTypes.STUDENTS,
                CallerSystemName = "Guardian WEB MVC",
                Language = default(LanguageTypes),

                Prefix = true
            };

            // The library receives server, database, credentials and encryption settings from
            // SQLFunctions rather than an open connection.
            TimeTableDLL.TimeTableDLL generator = new TimeTableDLL.TimeTableDLL(SQLFunctions.SQLServer, SQLFunctions.SQLServerDataBaseName,
                SQLFunctions.SQLServerUser, SQLFunctions.SQLServerPassword, SQLFunctions.SQLConnectionEncryption, SQLFunctions.SQLConnectionTrustServerCertificate);

            result = generator.TimeTable(timetableOptions);

            // A null or empty result gives the same empty data-source result as SLI_ID 0.
            if (result == null || result.Length == 0)
            {
                return Json(new List<TimetableItemWrapper>().ToDataSourceResult(request));
            }

            List<TimetableItemWrapper> items = result.Select(item => new TimetableItemWrapper { TimetableItem = item }).ToList();

            // The page size is set to the item count, so the data-source result returns every item
            // on a single page.
            request.PageSize = items.Count;
            return Json(items.ToDataSourceResult(request));
        }
        /// <summary>
        /// Returns a list holding one student's day-by-day absence info, or an empty list when that
        /// student is not among those found for username with the given options.
        /// </summary>
        [HttpGet]
        public async Task<JsonResult> GetOverview(string username, string activityType, ReportIntervalEnum? reportInterval, string fromDate, string toDate, int SLI_ID, string showingOptions = "0")
        {
            await CheckForAccess(SLI_ID);
            Thread.CurrentThread.CurrentCulture = new CultureInfo("da-DK");
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("da-DK");

            if (reportInterval == null) { reportInterval = ReportIntervalEnum.OneMonth; }

            // The student list is fetched for the username passed in, while CheckForAccess above
            // used the signed-in user.
            User user = await SqlUtil.GetUser(this, username);

            WebsiteSettings guardianSettings = Settings.WebSettings[user.WebsiteID];

            var customReportInterval = new ReportInterval();

            if (reportInterval == ReportIntervalEnum.CustomInterval)
            {
                customReportInterval.FromDate = Convert.ToDateTime(string.IsNullOrEmpty(fromDate) ? DateTime.Today.AddMonths(-1).ToString() : fromDate);
                customReportInterval.ToDate = Convert.ToDateTime(string.IsNullOrEmpty(toDate) ? DateTime.Today.ToString() : toDate);
                customReportInterval.Type = ReportIntervalEnum.CustomInterval;
            }

            var _reportInterval = (reportInterval == ReportIntervalEnum.CustomInterval ? customReportInterval : await WebsiteSettings.ResolveEnum((ReportIntervalEnum)reportInterval, user.MobilePhone));

            // showingOptions "0" and "1" both set onlyChosenUser, and "1" also sets the second
            // flag; any other value passes false for both.
            bool onlyChosenUser = showingOptions == "0" || showingOptions == "1";

            // Students are requested from offset 0 with count int.MaxValue and then narrowed to
            // the one SLI_ID, sorted by name; only the first match is used below.
            var students = await StudentsProvider.GetStudentsFromDB(user, showingOptions == "1", onlyChosenUser, activityType,
                _reportInterval, false, 0, int.MaxValue);

            students = students.Where(x => x.SLI_ID == SLI_ID).OrderBy(x => x.FullName).ToList();

            SqlUtil.ConnectionCreator dbConnection = new SqlUtil.ConnectionCreator();
            string sqlSentence = StudentsProvider.InjectActivityTypeFilterInline(guardianSettings.SQLSentence, activityType);

            if (students.Count == 0)
            {
                return Json(new List<StudentAbsenceDaysInfo>());
            }

            List<StudentAbsenceDaysInfo> studentAbsenceDaysInfo = new List<StudentAbsenceDaysInfo>();

            // A using declaration keeps the connection open until the method returns.
            using var conn = await dbConnection.GetConnection();
            studentAbsenceDaysInfo.Add
                (UMS.Data.Controllers.Absence.Generators.StudentDaysGenerator.GenerateStudentDays
                (conn, students.First().SLI_ID, _reportInterval.FromDate, _reportInterval.ToDate, sqlSentence));
            
            return Json(studentAbsenceDaysInfo);
        }
        /// <summary>
        /// Inserts a note of type 4 with the signed-in user's id, empty owner fields and zero event
        /// references, then redirects to Index. LoadGuardianComments reads type 4, so the new note
        /// appears among the page's comments.
        /// </summary>
        public async Task<ActionResult> CreateNote(int SLI_ID, string message, string activityType)
        {
            await CheckForAccess(SLI_ID);
            User user = await SqlUtil.GetUser(this);

            string sqlq =
            @"
INSERT INTO Absence_Notes (createtime, owner, ownerdomain, SLI_ID, note, notedate, notetype, SkemaBegivenhed_ID, SkemaBrikkerAdminServers_ID, Pap_Users_ID)
VALUES
(GETDATE(), '', '', @SLI_ID, @message, GETDATE(), @notetype, 0, 0, @Pap_users_id)";

            using (SqlConnection LocalSQLDBConnection = await SQLFunctions.Connect())
            {
                using (SqlCommand SQLCmd = new SqlCommand(sqlq, LocalSQLDBConnection))
                {
                    // Define parameters used in query
                    SQLCmd.Parameters.AddWithValue("@SLI_ID", SLI_ID);
                    SQLCmd.Parameters.AddWithValue("@message", message);
                    SQLCmd.Parameters.AddWithValue("@notetype", 4);
                    SQLCmd.Parameters.AddWithValue("@Pap_users_id", user.ID);

                    SQLCmd.ExecuteNonQuery();

                    return RedirectToAction("index", new { SLI_ID = SLI_ID, activityType = activityType });
                }
            }
        }
        /// <summary>
        /// Deletes the note only when both its id and the student match, so an id that belongs to
        /// another student deletes nothing; either way the user is redirected to Index.
        /// </summary>
        public async Task<ActionResult> DeleteNote(int SLI_ID, string id, string activityType)
        {
            await CheckForAccess(SLI_ID);
            string sqlq =
            @"
DELETE FROM Absence_Notes
WHERE
ID = @ID
And SLI_ID = @SLI_ID
";

            using (SqlConnection LocalSQLDBConnection = await SQLFunctions.Connect())
            {
                using (SqlCommand SQLCmd = new SqlCommand(sqlq, LocalSQLDBConnection))
                {
                    // Define parameters used in query
                    SQLCmd.Parameters.AddWithValue("@id", id);
                    SQLCmd.Parameters.AddWithValue("@SLI_ID", SLI_ID);

                    SQLCmd.ExecuteNonQuery();

                    return RedirectToAction("index", new { SLI_ID = SLI_ID, activityType = activityType });
                }
            }
        }

        /// <summary>
        /// Runs the comment query stored in resources with note type 4, the type CreateNote writes,
        /// and maps each row with ReaderToComment; Index calls it on every request, outside the
        /// cache.
        /// </summary>
        public async Task<System.Collections.Generic.List<GuardianWebCore.Models.Comment>> LoadGuardianComments(int SLI_ID)
        {
            string sqlq = Properties.Resources.GetGuardianComments;

            var parameters = new List<SqlParameter>
                {
                     new SqlParameter("notetype", 4),
                     new SqlParameter("SLI_ID", SLI_ID),
                };

            using (var dbConnection = await SQLFunctions.Connect())
            {
                return SqlHandler.ReadToModelList(dbConnection, sqlq, parameters
                 , ReaderToComment);
            }
        }

        /// <summary>
        /// The id and notedate casts need non-null int and datetime values or they throw; note and
        /// owner use ToString, which turns a DBNull into an empty string.
        /// </summary>
        public static Comment ReaderToComment(DataRow myReader)
        {
            var comment = new Comment
            {
                Id = (int)myReader["id"],
                Message = myReader["note"].ToString(),
                PapUser = myReader["owner"].ToString(),
                Notedate = (DateTime)myReader["notedate"]
            };

            return comment;
        }
    }
}
