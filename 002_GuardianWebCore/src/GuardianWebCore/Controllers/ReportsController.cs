/*
 * Builds per-student monthly absence reports as PDFs and returns them zipped, plus the page that
 * chooses the report's user, activity type, category code and interval. Index fills ViewBag with
 * the selectable users, activity types, category codes and the resolved interval for the view.
 * DownloadMonthPdf resolves the same interval and loads the students, their info row, activities
 * and per-day absence data. It then calls GenerateMonthReport once per student, which writes one
 * PDF into a per-user temp folder. That folder is zipped, deleted and streamed back. The helpers
 * below GenerateMonthReport format numbers, reason text and row colours for its table, and
 * ReaderToStudentInfo maps the SQL info rows.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Data.SqlClient;
using Telerik.Documents.Fixed.Model;
using Telerik.Documents.Fixed.Model.Editing;
using Telerik.Documents.Fixed.Model.Editing.Flow;
using Telerik.Documents.Fixed.Model.Editing.Tables;
using Telerik.Documents.Fixed.Model.Fonts;
using Telerik.Documents.Fixed.Model.Graphic;
using Telerik.Documents.Fixed.FormatProviders.Pdf;
using Telerik.Documents.Fixed.Model.Text;
using Telerik.Documents.Fixed.Model.ColorSpaces;
using Telerik.Documents.Media;
using Telerik.Documents.Primitives;
using Telerik.Documents.Core.Fonts;
using UMS.Data.Controllers;
using UMS.Data.Models.Absence;
using FontFamily = Telerik.Documents.Core.Fonts.FontFamily;
using Block = Telerik.Documents.Fixed.Model.Editing.Block;
using GuardianWebCore.Providers;
using GuardianWebCore.Models;
using GuardianWebCore.Utils;
using UMS.Data.Controllers.Absence.Generators;
using Color = Telerik.Documents.Fixed.Model.ColorSpaces.RgbColor;
using System.Text.RegularExpressions;
using System.IO;
using System.IO.Compression;
using Telerik.Documents.Fixed.Model.Data;

namespace GuardianWebCore.Controllers;

/// <summary>
/// MVC controller with two authorized actions and static PDF-building helpers; no state is shared
/// between requests apart from the injected logger.
/// </summary>
public class ReportsController : Controller
{
    private readonly ILogger<ReportsController> _logger;

    /// <summary>
    /// Layout offsets and font sizes for the report page; the font sizes are points and go through
    /// Unit.PointToDip before use, while PAGE_PADDING is used directly as a page coordinate.
    /// </summary>
    private const int PAGE_PADDING = 20;
    private const int HEADER_FONT_SIZE = 16;
    private const int SUBTITLE_FONT_SIZE = 14;
    private const int STUDENTINFO_FONT_SIZE = 8;
    private const int SIGNATURE_FONT_SIZE = 8;
    private const int LEGALNOTICE_FONT_SIZE = 8;
    private const int REASON_FONT_SIZE = 6;

    public ReportsController(ILogger<ReportsController> logger)
    {
        _logger = logger;
    }
    

    /// <summary>
    /// Renders the report selection page; when no otherUsername is given the report subject is the
    /// logged-in user, otherwise that named user, and their website's settings supply the default
    /// interval and logo.
    /// </summary>
    [Authorize]
    public async Task<ActionResult?> Index(string? otherUsername, string? activityType, string? categoryCode, UMS.Data.Models.Absence.ReportIntervalEnum? reportInterval, string? fromDate, string? toDate)
    {
        _logger.LogInformation("Index action called with parameters: otherUsername={otherUsername}, activityType={activityType}, reportInterval={reportInterval}, fromDate={fromDate}, toDate={toDate}", otherUsername, activityType, reportInterval, fromDate, toDate);

        // Danish culture makes the Convert.ToDateTime calls below parse day-first strings and
        // gives Danish month names in the "dd/MMMM/yyyy" strings put in ViewBag.
        System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("da-DK");
        System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("da-DK");

        // When the language-center flag on the first website settings entry is false, the view is
        // returned without any of the ViewBag values set further down.
        if (Settings.WebSettings[0].LanguageCenterFeatures == false)
        {
            return View();
        }

        User thisUser = await SqlUtil.GetUser(this);
        User user = otherUsername == null ? thisUser : (await SqlUtil.GetUser(this, otherUsername));

        ViewBag.User = user;
        ViewBag.OriginalUser = thisUser;

        // An explicit reportInterval wins; otherwise the user's website default is used. Only
        // ChooseInterval reads fromDate/toDate, defaulting to one month back through today; every
        // other value is resolved by WebsiteSettings.ResolveEnum.
        ReportIntervalEnum enumInterval = reportInterval ?? Settings.WebSettings[user.WebsiteID].ReportIntervalEnum;
        ReportInterval _reportInterval =  new ReportInterval();
        // Defaults are formatted with ToString and parsed back by Convert.ToDateTime under the
        // same da-DK culture, so the round trip yields the same day.
        if (enumInterval == ReportIntervalEnum.ChooseInterval) {
            _reportInterval = new ReportInterval
            {
                FromDate = Convert.ToDateTime(string.IsNullOrEmpty(fromDate) ? DateTime.Today.AddMonths(-1).ToString() : fromDate),
                ToDate = Convert.ToDateTime(string.IsNullOrEmpty(toDate) ? DateTime.Today.ToString() : toDate),
                Type = ReportIntervalEnum.ChooseInterval
            };
        }
        ReportInterval _reportInterval1 = enumInterval == ReportIntervalEnum.ChooseInterval ? _reportInterval : await WebsiteSettings.ResolveEnum(enumInterval, user.MobilePhone);

        List<ActivityTypeModel> activityTypeList = await ActivityProvider.GetActivityTypesAsync();
        ViewBag.ActivityTypeList = activityTypeList.OrderBy(p => p.ActivityType);
        List<string> categoryCodeList = await CategoryCodeProvider.GetCategoryCodesAsync();
        ViewBag.CategoryCodeList = categoryCodeList;
        // "DU" becomes the preselected activity type only if the list contains it
        // (case-insensitive); otherwise "All" is preselected.
        string defaultActivityType = activityTypeList.Any(x => x.ActivityType.Equals("DU", StringComparison.OrdinalIgnoreCase)) ? "DU" : "All";
        if(Settings.WebSettings[0].LanguageCenterFeatures  == true)
        {
            ViewBag.SelectedActivityType = activityType ?? defaultActivityType;
            activityType ??= defaultActivityType;
        }
        else
        {
            ViewBag.SelectedActivityType = activityType ?? "All";
            activityType ??= "All";
        }
        // ViewBag.ReportInterval holds the enum's integer value, so the view compares numbers, not
        // names.
        ViewBag.SelectedCategoryCode = categoryCode ?? "All";
        ViewBag.IntervalFromDate = _reportInterval1.FromDate.ToString("dd/MMMM/yyyy");
        ViewBag.IntervalToDate = _reportInterval1.ToDate.ToString("dd/MMMM/yyyy");
        ViewBag.ReportInterval = (int)enumInterval;

        var now = DateTime.Now;

        ViewBag.useDebug = false;

        // Other users are those returned for the logged-in user, not for the report subject,
        // sorted by ShownName for the drop-down.
        List<OtherUser> OtherUser = await UserProvider.GetOtherUsers(thisUser);
        ViewBag.OtherUsersList = OtherUser.OrderBy(p => p.ShownName);

        ViewBag.Logo = Settings.WebSettings[user.WebsiteID].LogoFileName;

        return View();
    }

    /// <summary>
    /// Produces a zip with one PDF per matching student of the given user for the resolved
    /// interval. OnlyActive and activityType are passed to the student query, and categoryCode
    /// filters the result in memory.
    /// </summary>
    [Authorize]
    public async Task<FileResult> DownloadMonthPdf(string username, string? activityType, string? categoryCode, UMS.Data.Models.Absence.ReportIntervalEnum? reportInterval, string? fromDate, string? toDate, bool OnlyActive = true)
    {
        System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("da-DK");
        System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("da-DK");

        User user = await SqlUtil.GetUser(this, username);
        WebsiteSettings guardianSettings = Settings.WebSettings[user.WebsiteID];

        // Temp files and folders
        string tempPath = Path.Combine(Path.Combine(Path.GetTempPath(), "guardian"), user.Username);

		// Path.GetTempFileName creates an empty .tmp file; removing ".tmp" and adding ".zip" gives
		// a different path, which ZipFile.CreateFromDirectory then creates.
		string destFile = Path.GetTempFileName().Replace(".tmp", "") + ".zip";
        // All PDFs for this request go into temp/guardian/<username>, which is zipped and then
        // deleted as a whole.
        DirectoryInfo dirToZip = Directory.CreateDirectory(tempPath);

        ReportIntervalEnum enumInterval = reportInterval ?? guardianSettings.ReportIntervalEnum;
        ReportInterval _reportInterval = new ReportInterval();
        if (enumInterval == ReportIntervalEnum.ChooseInterval)
        {
            _reportInterval = new ReportInterval
            {
                FromDate = Convert.ToDateTime(string.IsNullOrEmpty(fromDate) ? DateTime.Today.AddMonths(-1).ToString() : fromDate),
                ToDate = Convert.ToDateTime(string.IsNullOrEmpty(toDate) ? DateTime.Today.ToString() : toDate),
                Type = ReportIntervalEnum.ChooseInterval
            };
        }
        // Same interval resolution as in Index: ChooseInterval uses the parsed fromDate/toDate,
        // and any other value goes through ResolveEnum with the user's mobile phone.
        ReportInterval _reportInterval1 = enumInterval == ReportIntervalEnum.ChooseInterval ? _reportInterval : await WebsiteSettings.ResolveEnum(enumInterval, user.MobilePhone);

        List<Student> students = await StudentsProvider.GetStudentsFromDB(user, false, OnlyActive, activityType, _reportInterval1);
        // A null, empty or "all" categoryCode keeps every student. Any other value keeps only
        // students whose CategoryCode matches it case-insensitively, so students with a null code
        // are dropped.
        students = students.FindAll(s => string.IsNullOrEmpty(categoryCode) || categoryCode.Equals("all", StringComparison.OrdinalIgnoreCase) || (s.CategoryCode != null && s.CategoryCode.Equals(categoryCode, StringComparison.OrdinalIgnoreCase)));

        // These IDs drive every following query: the info SQL, the activity generator and the day
        // generator all get the same list.
        List<int> SLI_IDs = students.Select(x => x.SLI_ID).ToList();
        // The list is bound as the table-valued parameter @IDs. DISTINCT plus ISNULL fallbacks
        // prefer the internship values from Students (UserTypes_ID = 1) over the grouping/category
        // values linked through PAP_Users_Xref_SLI. The column order matters because
        // ReaderToStudentInfo checks DBNull by ordinal.
        string sql = $@"
--DECLARE @IDs AS dbo.UMSIntID
--INSERT INTO @IDs 
--Select * From (VALUES
--(196863), (210040)
--) AS value(v)

Select Distinct SLI.ID As SLI_ID
, ISNULL(Students.Internship_MunicipalCode, PAP_GroupingCodes.Code) as MunicipalCode
, SLI.SLI_ID_Student as StudentId
, SLI.CPR as StudentSsn
, SLI.GivenName + ' ' + SLI.SurName as StudentName
, ISNULL(Students.Internship_CategoryCode, ISNULL(PAP_Users_Xref_SLI.CategoryCode, '')) as CategoryCode
, ISNULL(Students.Internship_ContactName, '') + ' ' + ISNULL(Students.Internship_ContactSurName, '') as ContactFullName
From SLI
Left Join PAP_Users_Xref_SLI on PAP_Users_Xref_SLI.SLI_ID = SLI.ID
Left Join PAP_Users on PAP_Users.ID = PAP_Users_Xref_SLI.PAP_Users_ID
Left Join PAP_GroupingCodes on PAP_GroupingCodes.ID = PAP_Users_Xref_SLI.PAP_GroupingCodes_ID
Left Join (Select Distinct SLI_ID, Internship_MunicipalCode, Internship_CategoryCode, Internship_ContactName, Internship_ContactSurName From Students Where UserTypes_ID = 1) As Students On Students.SLI_ID = SLI.ID

Where
SLI.ID In (Select ID From @IDs)
";

        // SQL.ConvertToSQLParameter turns the ID list into the parameter named IDs that the query
        // reads as @IDs.
        List<SqlParameter> parameters = new List<SqlParameter>() { SQL.ConvertToSQLParameter(SLI_IDs, "IDs")};

        // Combines the website's configured SQL sentence with the activity-type filter; the result
        // is passed to both generators so activities and days are restricted the same way.
        string sqlInject = StudentsProvider.InjectActivityTypeFilterInline(guardianSettings.SQLSentence, activityType);

        using SqlConnection conn = await SQLFunctions.Connect();
        // One GuardianStudentInfo per returned row, built by ReaderToStudentInfo; students without
        // an SLI row produce no PDF.
        List<UMS.Data.Controllers.Absence.Generators.ReportsGenerator.GuardianStudentInfo> studentInfo = UMS.Data.Controllers.SqlHandler.ReadToModelList(conn, sql, parameters, ReaderToStudentInfo);

        // Activities and per-day absence come from the same connection, the same IDs and the same
        // resolved FromDate/ToDate range.
        List<UMS.Data.Models.Absence.Students.StudentAbsencePrActivity> activities = UMS.Data.Controllers.Absence.Generators.StudentAbsenceGenerator.GenerateStudentAbsencePrActivity(conn, SLI_IDs, _reportInterval1.FromDate, _reportInterval1.ToDate, sqlInject);
        IEnumerable<string> activitieTypes = activities.Select(a => a.activity).Where(a => !string.IsNullOrEmpty(a));
        List<UMS.Data.Models.Absence.Students.StudentAbsenceDaysInfo> daysGrouping = UMS.Data.Controllers.Absence.Generators.StudentDaysGenerator.GenerateStudentDays(conn, SLI_IDs, _reportInterval1.FromDate, _reportInterval1.ToDate, sqlInject);

        studentInfo.ForEach(s =>
        {
            // Activity rows with an empty activityType are ignored for the "Kategori" line but
            // still count for the "Hold" list built below.
            var studentActivities = activities.Where(x => x.SLI_ID == s.SLI_ID && !string.IsNullOrEmpty(x.activityType));
            // Starts as an empty array, so a student with no day data still gets a report with
            // blank day rows and zero totals.
            var studentDaysFull = new List<UMS.Data.Models.Absence.Students.StudentAbsenceDayWithReasons>().ToArray();
            
            // The first grouping with this SLI_ID supplies the days; a null list or no match keeps
            // the empty array.
            if (daysGrouping != null) { 
                var studentDaysGrouping = daysGrouping.FirstOrDefault(x => x.Info.SLI_ID == s.SLI_ID);
                if (studentDaysGrouping != null) { studentDaysFull = studentDaysGrouping.Days; }
            }
            string? reportLegalNotice = guardianSettings.ReportLegalNotice;

            // LessonLength 45 converts minutes into lessons in the PDF, e.g. 90 available minutes
            // become 2.00 lessons.
            var monthReportSettings = new UMS.Data.Controllers.Reports.MonthReportSettings { FromDate = _reportInterval1.FromDate, ToDate = _reportInterval1.ToDate, LegalNotice = reportLegalNotice, StudentDays = studentDaysFull, LessonLength = 45, SchoolName = guardianSettings.DisplayName };
            
            monthReportSettings.ContactPersonInfo = new UMS.Data.Controllers.Reports.ContactPersonInfo
                {
                    municipalCode = s.MunicipalCode?.Trim(),
                    contactFullName = s.ContactFullName?.Trim()
                };

            // activites lists every non-empty activity name for the student without removing
            // duplicates. activityTypes is distinct; with a specific activityType filter it keeps
            // only matching types.
            monthReportSettings.StudentInfo = new UMS.Data.Controllers.Reports.StudentInfo
            {
                SLI_ID = s.SLI_ID,
                Username = s.StudentId,
                fullName = s.StudentName,
                ssn = s.StudentSsn,
                activites = activities.Where(x => x.SLI_ID == s.SLI_ID).Select(a => a.activity).Where(a => !string.IsNullOrEmpty(a)).ToArray(),
                activityTypes = (activityType != null && !activityType.Equals("all", StringComparison.OrdinalIgnoreCase))
                ? studentActivities.Where(a => a.activityType.Equals(activityType, StringComparison.OrdinalIgnoreCase))
                                .Select(a => a.activityType)
                                .Distinct()
                                .ToArray()
                : studentActivities.Select(a => a.activityType).Distinct().ToArray(),
                categorycode = s.CategoryCode
            };

            // Writes the student's PDF into tempPath synchronously before the next student is
            // handled.
            GenerateMonthReport(tempPath, monthReportSettings, guardianSettings.UseCPR);
        });

        // Create zip
        string startPath = dirToZip.FullName;
        // Zips the whole per-user folder with its PDFs at the root level of the archive.
        ZipFile.CreateFromDirectory(startPath, destFile);

		// The folder is removed right after zipping; the zip at destFile is all that remains for
		// the response.
		Directory.Delete(tempPath, true);

		// DeleteOnClose removes the zip once the response stream that File disposes is closed.
		var fileContents = new FileStream(destFile, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, FileOptions.DeleteOnClose); ;

        return File(fileContents, "application/zip", user.Username + ".zip");
    }

    /// <summary>
    /// Draws one single-page PDF for one student and writes it into tempPath. Top to bottom it has
    /// a centred title and school name, an interval subtitle, student info lines, and a day-by-day
    /// table with a totals row. Below them come two signature lines and the legal notice at the
    /// foot.
    /// </summary>
    private static void GenerateMonthReport(string tempPath, UMS.Data.Controllers.Reports.MonthReportSettings monthReportSettings, bool UseCPR)
    {
        // The token is only passed to Block.Measure; nothing cancels it.
        var cancelSource = new CancellationTokenSource();
        var cancelToken = cancelSource.Token;

        var culture = new System.Globalization.CultureInfo("da-DK");
        // Setting the default thread cultures to da-DK makes it the culture for threads that have
        // none set explicitly, affecting the whole process and not only this report.
        System.Globalization.CultureInfo.DefaultThreadCurrentCulture = culture;
        System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = culture;

        var si = monthReportSettings.StudentInfo;
        var cpi = monthReportSettings.ContactPersonInfo;
        string fullName = monthReportSettings.StudentInfo.fullName;        

        // All content goes on the first page; positions below are absolute offsets from its
        // top-left corner built from measured block heights.
        RadFixedDocument document = new RadFixedDocument(false);
        document.DocumentInfo.Author = "Nordvik Data A/S - UMS";
        document.DocumentInfo.Title =  "Fraværsrapport";
        document.DocumentInfo.Description = "Fraværsrapport udtrukket fra UMS leveret af Nordvik Data A/S";

        RadFixedPage page = document.Pages.AddPage();
        FixedContentEditor contentEditor = new FixedContentEditor(page, false);

        Block block = new Block();
        block.TextProperties.FontSize = Unit.PointToDip(HEADER_FONT_SIZE);
        block.HorizontalAlignment = HorizontalAlignment.Center;
        block.InsertText(new FontFamily("Helvetica"), FontStyles.Normal, FontWeights.Heavy, "Månedsrapport");
        block.InsertLineBreak();
        block.InsertText(new FontFamily("Helvetica"), FontStyles.Normal, FontWeights.Heavy, monthReportSettings.SchoolName);
        // Blocks are centred by measuring them against the page width minus both paddings and
        // offsetting by half the leftover width.
        Size blockSize = block.Measure(new Size(document.Pages.First().Size.Width - (PAGE_PADDING * 2), double.PositiveInfinity), cancelToken);
        var blockWidth = (document.Pages.First().Size.Width - blockSize.Width) / 2;
        // The title starts at half a padding (10) from the top.
        contentEditor.Position.Translate(blockWidth, PAGE_PADDING / 2);
        contentEditor.DrawBlock(block);

        Block subtitle = new Block();
        subtitle.TextProperties.FontSize = Unit.PointToDip(SUBTITLE_FONT_SIZE);
        subtitle.HorizontalAlignment = HorizontalAlignment.Center;
        subtitle.InsertText($"{monthReportSettings.FromDate:MMMM yyyy} ---- {monthReportSettings.ToDate:MMMM yyyy}");
        Size sTitleSize = subtitle.Measure(new Size(document.Pages.First().Size.Width - (PAGE_PADDING * 2), double.PositiveInfinity), cancelToken);
        var sTitleWidth = (document.Pages.First().Size.Width - sTitleSize.Width) / 2;
        // The subtitle sits one padding below the title's height; ActualSize is available because
        // the block has already been measured and drawn.
        contentEditor.Position.Translate(sTitleWidth, block.ActualSize.Height + PAGE_PADDING);
        contentEditor.DrawBlock(subtitle);

        Block studentInfo = new Block();
        studentInfo.TextProperties.FontSize = Unit.PointToDip(STUDENTINFO_FONT_SIZE);
        studentInfo.HorizontalAlignment = HorizontalAlignment.Left;
        studentInfo.InsertText($"Navn: {fullName}");
        studentInfo.InsertLineBreak();
        studentInfo.InsertText("Personnummer: " + si.ssn);
        studentInfo.InsertLineBreak();
        // When no activity type is available the label is still printed with nothing after it, so
        // the info block always has the same six lines.
        if (si.activityTypes != null && si.activityTypes.Length > 0)
        {
            studentInfo.InsertText("Kategori: " + String.Join(", ", si.activityTypes));
            studentInfo.InsertLineBreak();
        } else
        {
            studentInfo.InsertText("Kategori:");
            studentInfo.InsertLineBreak();
        }
        studentInfo.InsertText("Henviser kategori-kode: " + si.categorycode);
        studentInfo.InsertLineBreak();
        studentInfo.InsertText("Henviser: " + cpi.municipalCode);
        studentInfo.InsertLineBreak();
        studentInfo.InsertText("Kontaktperson: " + cpi.contactFullName);
        studentInfo.InsertLineBreak();
        if (si.activites != null && si.activites.Length > 0)
        {
            studentInfo.InsertText("Hold: " + String.Join(", ", si.activites));
        } else
        {
            studentInfo.InsertText("Hold:");
        }
        // Student info starts two paddings below title plus subtitle, left-aligned at one padding.
        contentEditor.Position.Translate(PAGE_PADDING, block.ActualSize.Height + subtitle.ActualSize.Height + (PAGE_PADDING * 2));
        contentEditor.DrawBlock(studentInfo);

        // Collapsed 0.25-wide borders with zero spacing give a single grid line between cells.
        Table table = new Table();
        Border border = new Border(0.25, RgbColors.Black);
        table.Borders = new TableBorders(border);
        table.DefaultCellProperties.Borders = new TableCellBorders(border, border, border, border);
        table.DefaultCellProperties.Padding = new Thickness(2);
        table.BorderSpacing = 0;
        table.BorderCollapse = BorderCollapse.Collapse;

        // Header
        TableRow headerRow = table.Rows.AddTableRow();

        // Six header columns: date, offered lessons, absence lessons and three reason columns.
        // Every body row and the totals row must add exactly six cells to stay aligned.
        TableCell datoColumn = headerRow.Cells.AddTableCell();
        datoColumn.PreferredWidth = 80;
        Block datoColumnBlock = datoColumn.Blocks.AddBlock();
        datoColumnBlock.HorizontalAlignment = HorizontalAlignment.Center;
        datoColumnBlock.InsertText("Dato");

        TableCell feriedageColumn = headerRow.Cells.AddTableCell();
        feriedageColumn.PreferredWidth = 80;
        Block feriedageColumnBlock = feriedageColumn.Blocks.AddBlock();
        feriedageColumnBlock.InsertText("Tilbudte");
        feriedageColumnBlock.InsertLineBreak();
        feriedageColumnBlock.InsertText("lektioner");

        TableCell fravaersdageColumn = headerRow.Cells.AddTableCell();
        fravaersdageColumn.PreferredWidth = 80;
        Block fravaersdageColumnBlock = fravaersdageColumn.Blocks.AddBlock();
        fravaersdageColumnBlock.InsertText("Fraværs-");
        fravaersdageColumnBlock.InsertLineBreak();
        fravaersdageColumnBlock.InsertText("lektioner");

        headerRow.Cells.AddTableCell().Blocks.AddBlock().InsertText("Kursist årsag");
        headerRow.Cells.AddTableCell().Blocks.AddBlock().InsertText("Admin årsag");
        headerRow.Cells.AddTableCell().Blocks.AddBlock().InsertText("Lærer årsag");

        // Header cells get a grey background and top-aligned text so the two-line headers and
        // one-line headers start at the same height.
        foreach (var cell in headerRow.Cells) {
            cell.Background = new RgbColor(220,220,220);

            foreach (var b in cell.Blocks.Cast<Block>())
            {
                b.VerticalAlignment = VerticalAlignment.Top;
            }
        }

        // One row per calendar day from FromDate through ToDate inclusive, whether or not the
        // student has data for that day.
        var curDate = monthReportSettings.FromDate;
        while (curDate <= monthReportSettings.ToDate)
        {
            // Days are matched by date only, ignoring time of day; the first match wins if several
            // share a date.
            var curStudentDay = monthReportSettings.StudentDays.FirstOrDefault(d => d.Date.Date == curDate.Date);

            TableRow bodyRow = table.Rows.AddTableRow();

            Block dateBlock = bodyRow.Cells.AddTableCell().Blocks.AddBlock();
            dateBlock.LeftIndent = 2;
            dateBlock.RightIndent = 2;
            dateBlock.InsertText(curDate.ToString("dd-MM-yyyy"));

            if (curStudentDay != null)
            {
                Block tidtabelleBlock =
                    bodyRow.Cells.AddTableCell().Blocks.AddBlock();
                tidtabelleBlock.HorizontalAlignment =
                    HorizontalAlignment.Right;
                // Minutes divided by LessonLength, e.g. 135 absent minutes over 45 give 3.00.
                tidtabelleBlock.InsertText(
                    FormatDecimal(curStudentDay.AvailableMinutes /
                                  monthReportSettings.LessonLength));

                Block fravaersBlock =
                    bodyRow.Cells.AddTableCell().Blocks.AddBlock();
                fravaersBlock.HorizontalAlignment =
                    HorizontalAlignment.Right;
                fravaersBlock.InsertText(
                    FormatDecimal(curStudentDay.AbsenceMinutes /
                                  monthReportSettings.LessonLength));

                Block studentreason =
                    bodyRow.Cells.AddTableCell().Blocks.AddBlock();
                studentreason.TextProperties.FontSize =
                    Unit.PointToDip(REASON_FONT_SIZE);
                AddReasons(studentreason,
                    curStudentDay.StudentReasons);

                Block adminReason =
                    bodyRow.Cells.AddTableCell().Blocks.AddBlock();
                adminReason.TextProperties.FontSize =
                    Unit.PointToDip(REASON_FONT_SIZE);
                AddReasons(adminReason,
                    curStudentDay.AdminReasons);

                Block leaderReason =
                    bodyRow.Cells.AddTableCell().Blocks.AddBlock();
                leaderReason.TextProperties.FontSize =
                    Unit.PointToDip(REASON_FONT_SIZE);
                AddReasons(leaderReason,
                    curStudentDay.TeacherReasons);
            }
            else
            {
                // Days without data get five empty cells so the row still has six columns.
                bodyRow.Cells.AddTableCell().Blocks.AddBlock()
                    .InsertText("");
                bodyRow.Cells.AddTableCell().Blocks.AddBlock()
                    .InsertText("");
                bodyRow.Cells.AddTableCell().Blocks.AddBlock()
                    .InsertText("");
                bodyRow.Cells.AddTableCell().Blocks.AddBlock()
                    .InsertText("");
                bodyRow.Cells.AddTableCell().Blocks.AddBlock()
                    .InsertText("");
            }

            // Every cell in the row gets the colour from CalculateBackgroundOnStudentDay, so a
            // fully absent day is tinted across the whole row.
            foreach (var cell in bodyRow.Cells)
            {
                cell.Background = CalculateBackgroundOnStudentDay(curStudentDay);
            }

            curDate = curDate.AddDays(1);
        }


        TableRow totalRow = table.Rows.AddTableRow();
        totalRow.Cells.AddTableCell().Blocks.AddBlock().InsertText("Total");

        // Totals sum all StudentDays, not only the days inside the printed range, and start from
        // 0.0 so the division is in floating point.
        var totalTidstabelle = monthReportSettings.StudentDays.Aggregate(0.0, (prev, next) => prev + next.AvailableMinutes) / monthReportSettings.LessonLength;
        var totalFravaersdage = monthReportSettings.StudentDays.Aggregate(0.0, (prev, next) => prev + next.AbsenceMinutes) / monthReportSettings.LessonLength;
        // The zero check keeps the percentage at 0 when no lessons were offered. Example: 20
        // offered and 3 absent lessons give 15.00.
        var totalFraperc = totalTidstabelle == 0 ? 0 : (totalFravaersdage / totalTidstabelle) * 100;

        Block totalTidstabelleBlock = totalRow.Cells.AddTableCell().Blocks.AddBlock();
        totalTidstabelleBlock.InsertText(FormatDecimal(totalTidstabelle) ?? "");
        totalTidstabelleBlock.HorizontalAlignment = HorizontalAlignment.Right;

        Block totalFravaersBlock = totalRow.Cells.AddTableCell().Blocks.AddBlock();
        totalFravaersBlock.InsertText(FormatDecimal(totalFravaersdage) ?? "");
        totalFravaersBlock.HorizontalAlignment = HorizontalAlignment.Right;

        totalRow.Cells.AddTableCell().Blocks.AddBlock().InsertText("");
        totalRow.Cells.AddTableCell().Blocks.AddBlock().InsertText("");
        // The percentage fills the sixth column so the totals row keeps six cells.
        totalRow.Cells.AddTableCell().Blocks.AddBlock().InsertText("Fraværende " + FormatDecimal(totalFraperc) + "%");

        foreach (var cell in totalRow.Cells)
        {
            cell.Background = new RgbColor(220, 220, 220);
        }


        // The table starts 2.5 paddings below the three blocks above it, at the left padding.
        contentEditor.Position.Translate(PAGE_PADDING, block.ActualSize.Height + subtitle.ActualSize.Height + studentInfo.ActualSize.Height + (PAGE_PADDING * 2.5));
		table.LayoutType = TableLayoutType.AutoFit;
        // AutoFit sizes columns to content within the page width minus both paddings; the table is
        // drawn on this single page.
        contentEditor.DrawTable(table, new Size(document.Pages.First().Size.Width - (PAGE_PADDING * 2), double.PositiveInfinity));



        contentEditor.GraphicProperties.StrokeColor = RgbColors.Black;
        contentEditor.GraphicProperties.StrokeThickness = 0.5;

        // The student signature line is 140 units above the page bottom, and the institution line
        // is 60 units lower; each spans from 80 in from either side.
        var yPosForlinje = document.Pages.First().Size.Height - 140.0;
        contentEditor.Position.Translate(0, yPosForlinje);
        contentEditor.DrawLine(new Point(80, 0), new Point(document.Pages.First().Size.Width - 80, 0));

        var kursistText = new Block();
        kursistText.TextProperties.FontSize = Unit.PointToDip(SIGNATURE_FONT_SIZE);
        kursistText.HorizontalAlignment = HorizontalAlignment.Center;
        kursistText.InsertText(new FontFamily("Helvetica"), FontStyles.Normal, FontWeights.Heavy, "Kursist");
        Size kursistTextSize = kursistText.Measure(new Size(document.Pages.First().Size.Width - (PAGE_PADDING * 2), double.PositiveInfinity), cancelToken);
        var kursistTextWidth = (document.Pages.First().Size.Width - kursistTextSize.Width) / 2;
        // Each signature label is centred 5 units below its line.
        contentEditor.Position.Translate(kursistTextWidth, yPosForlinje + 5);
        contentEditor.DrawBlock(kursistText);




        contentEditor.Position.Translate(0, yPosForlinje + 60);
        contentEditor.DrawLine(new Point(80, 0), new Point(document.Pages.First().Size.Width - 80, 0));

        var institutionText = new Block();
        institutionText.TextProperties.FontSize = Unit.PointToDip(SIGNATURE_FONT_SIZE);
        institutionText.HorizontalAlignment = HorizontalAlignment.Center;
        institutionText.InsertText(new FontFamily("Helvetica"), FontStyles.Normal, FontWeights.Heavy, "Institution");
        Size institutionTextSize = institutionText.Measure(new Size(document.Pages.First().Size.Width - (PAGE_PADDING * 2), double.PositiveInfinity), cancelToken);
        var institutionTextWith = (document.Pages.First().Size.Width - institutionTextSize.Width) / 2;
        contentEditor.Position.Translate(institutionTextWith, yPosForlinje + 60 + 5);
        contentEditor.DrawBlock(institutionText);;

        Block legalNotice = new Block();
        legalNotice.TextProperties.FontSize = Unit.PointToDip(LEGALNOTICE_FONT_SIZE);
        legalNotice.HorizontalAlignment = HorizontalAlignment.Center;
        legalNotice.InsertText(monthReportSettings.LegalNotice);
        Size legalNoticeSize = legalNotice.Measure(new Size(document.Pages.First().Size.Width - (PAGE_PADDING * 2), double.PositiveInfinity), cancelToken);
        var legalNoticeWidth = (document.Pages.First().Size.Width - legalNoticeSize.Width) / 2;
        // The legal notice is centred 20 units above the page bottom, below both signature lines.
        yPosForlinje = document.Pages.First().Size.Height - 20;
        contentEditor.Position.Translate(legalNoticeWidth, yPosForlinje);
        contentEditor.DrawBlock(legalNotice);

        // Create a PdfProvider to export the RadFixedDocument to an arbitrary Stream:
        PdfFormatProvider provider = new PdfFormatProvider();
        // With UseCPR the file is named by the full ssn; otherwise only its first six characters
        // are used, so ssn must then have at least six characters.
        var filename = UseCPR ? si.ssn : si.ssn.Substring(0, 6) ;
        using (var stream = System.IO.File.OpenWrite(Path.Combine(tempPath, filename + ".pdf")))
        {
            // Export gets a 30-second timeout.
            provider.Export(document, stream, TimeSpan.FromSeconds(30));
            stream.Close();
        }
    }

    /// <summary>
    /// Writes each distinct non-blank reason on its own line. Example: [" Syg", "Syg", ""] prints
    /// "Syg" once, because trimming happens before the case-sensitive Distinct. A null array leaves
    /// the cell empty.
    /// </summary>
    private static void AddReasons(Block reasonBlock, string[] reasons)
    {
        if (reasons != null)
        {
            IEnumerable<string> distinctReasons = reasons
                .Where(r => !string.IsNullOrWhiteSpace(r))
                .Select(s => s.Trim())
                .Distinct();


            foreach (var reason in distinctReasons)
            {
                reasonBlock.InsertText(RemoveEmoji(reason));
                reasonBlock.InsertLineBreak();
            }
        }
    }



    /// <summary>
    /// Null or whitespace input returns an empty string.
    /// </summary>
    public static string RemoveEmoji(string input)
    {

        if (string.IsNullOrWhiteSpace(input)) { return ""; }

        // Encoding to ISO-8859-1 and decoding again replaces characters outside Latin-1, such as
        // emoji, with '?' before further handling.
        byte[] bytes1 = System.Text.Encoding.GetEncoding("iso-8859-1").GetBytes(input);
        input = System.Text.Encoding.GetEncoding("iso-8859-1").GetString(bytes1);

        input = input.Trim().Replace("'", "''");
        Regex rep = new Regex(@"/exec(\s|\+)+(s|x)p\w+/ix");
        input = rep.Replace(input, @"/exec(\s|\+)+(s|x)p\w+/ix");

        return input;
    }

    /// <summary>
    /// Colours a day row pale red only when the student missed every available minute. Example: 90
    /// of 90 minutes gives red, 45 of 90 gives normal. A null day, zero available or zero absent
    /// minutes also gives the normal colour.
    /// </summary>
    private static RgbColor CalculateBackgroundOnStudentDay(UMS.Data.Models.Absence.Students.StudentAbsenceDay day)
    {
        var Normal = new RgbColor(248, 248, 255);
        var OnAbsence = new RgbColor(255, 205, 210);


        if (day == null || day.AvailableMinutes == 0 || day.AbsenceMinutes == 0)
        {
            return Normal;
        }
        if (day.AbsenceMinutes == day.AvailableMinutes)
        {
            return OnAbsence;
        }
        return Normal;
    }
    /// <summary>
    /// Rounds to two decimals with Math.Round's default midpoint-to-even rule. The current culture
    /// supplies the separator, so under da-DK 2.5 prints as "2,50".
    /// </summary>
    private static string FormatDecimal(double input)
    {
        return Math.Round(input, 2).ToString("0.00");
    }


    /// <summary>
    /// Maps one row of the info SQL. Ordinals 1 to 6 must match the SELECT column order for the
    /// DBNull checks, and SLI_ID is cast without a null check.
    /// </summary>
    private static UMS.Data.Controllers.Absence.Generators.ReportsGenerator.GuardianStudentInfo ReaderToStudentInfo(System.Data.DataRow reader)
    {
        return new UMS.Data.Controllers.Absence.Generators.ReportsGenerator.GuardianStudentInfo()
        {
            SLI_ID = (int)reader["SLI_ID"],
            MunicipalCode = UMS.Data.Controllers.SqlHandler.IsDBNull(reader, 1) ? null : (string)reader["MunicipalCode"],
            StudentId = UMS.Data.Controllers.SqlHandler.IsDBNull(reader, 2) ? null : (string)reader["StudentId"],
            StudentSsn = UMS.Data.Controllers.SqlHandler.IsDBNull(reader, 3) ? null : (string)reader["StudentSsn"],
            StudentName = UMS.Data.Controllers.SqlHandler.IsDBNull(reader, 4) ? null : (string)reader["StudentName"],
            CategoryCode = UMS.Data.Controllers.SqlHandler.IsDBNull(reader, 5) ? null : (string)reader["CategoryCode"],
            ContactFullName = UMS.Data.Controllers.SqlHandler.IsDBNull(reader, 6) ? null : (string)reader["ContactFullName"]
        };
    }
}
