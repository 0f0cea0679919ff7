/*
 * Serves the student overview for the signed-in user, or for another user they pick, plus two JSON
 * endpoints: a student search and the list of selectable other users. Index reads its filters from
 * the query, loads every matching student through GetStudents, then filters by category, sorts and
 * pages the list in memory. Search loads active and inactive students and matches a text filter
 * against names, student numbers and CPR or birthday. GetStudents always calls
 * LoadExtraGroupingCodes before querying, so the user's grouping codes are cached on the User
 * object and possibly written back to the user cookie.
 */
using UMS.Data.Models.Absence;
using UMS.Data.Controllers;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Http;
using GuardianWebCore.Models;
using GuardianWebCore.Utils;
using Microsoft.AspNetCore.Authorization;
using GuardianWebCore.Providers;
using X.PagedList;
using System.Security.Cryptography;
using Kendo.Mvc.UI;
using System.ComponentModel.DataAnnotations;
using Kendo.Mvc.Extensions;

namespace GuardianWebCore.Controllers;

public class HomeController : Controller
{
    [Authorize]
    public async Task<ActionResult> Index([FromQuery] int? page,
                [FromQuery] int? pagesize, [FromQuery] string sortString, string? otherUserName, string activityType, string CategoryCode, ReportIntervalEnum? reportInterval, string fromDate, string toDate, string showingOptions = "0")
    {
        // Danish culture makes Convert.ToDateTime and DateTime.ToString below use the same date
        // format, so the default dates round-trip.
        Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("da-DK");
        Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("da-DK");

        User thisUser = await SqlUtil.GetUser(this);
        // A null otherUserName means the user views their own data; otherwise website settings
        // below come from the viewed user's WebsiteID.
        User user = otherUserName == null ? thisUser : await SqlUtil.GetUser(this, otherUserName);
        // An explicit interval from the query wins; otherwise the viewed user's website default is
        // used.
        var _localreportInterval = reportInterval ?? Settings.WebSettings[user.WebsiteID].ReportIntervalEnum;

        // The bell needs language center features and is hidden when viewing a different user.
        ViewBag.ShowBell = Settings.WebSettings[0].LanguageCenterFeatures && (otherUserName == null || thisUser.ID == user.ID);
        ViewBag.User = thisUser;
        var _tmpIntervalForm = new ReportInterval();
        if (_localreportInterval == ReportIntervalEnum.Interval)
        {
            //Interval
            _tmpIntervalForm.FromDate = Convert.ToDateTime(string.IsNullOrEmpty(fromDate) ? DateTime.Today.AddMonths(-1).ToString() : fromDate);
            _tmpIntervalForm.ToDate = Convert.ToDateTime(string.IsNullOrEmpty(toDate) ? DateTime.Today.ToString() : toDate);
            _tmpIntervalForm.Type = ReportIntervalEnum.Interval;
        }

        // Only Interval uses the query dates; other interval types are resolved from the enum and
        // the user's mobile phone.
        ReportInterval _reportInterval = _localreportInterval == ReportIntervalEnum.Interval ? _tmpIntervalForm : await WebsiteSettings.ResolveEnum(_localreportInterval, user.MobilePhone);

        // From here ViewBag.User holds the viewed user, while OriginalUser keeps the signed-in
        // one.
        ViewBag.User = user;
        ViewBag.OriginalUser = thisUser;
        ViewBag.OtherUsername = otherUserName;
        ViewBag.Logo = Settings.WebSettings[user.WebsiteID].LogoFileName;

        var OtherUsers = await UserProvider.GetOtherUsers(thisUser);

        ViewBag.OtherUsersList = OtherUsers.OrderBy(p => p.ShownName);

        var typesFromDb = await ActivityProvider.GetActivityTypesAsync();

        ViewBag.ActivityTypeList = typesFromDb.OrderBy(p => p.ActivityType);

        // "DU" becomes the default only if that type exists, compared case-insensitively.
        var defaultActivityType = typesFromDb.Any(x => x.ActivityType.Equals("DU", StringComparison.OrdinalIgnoreCase)) ? "DU" : "All";

        // Only a missing activityType gets a default; an explicit value is kept as given.
        activityType ??= Settings.WebSettings[0].LanguageCenterFeatures ? defaultActivityType : "All";
        ViewBag.SelectedActivityType = activityType;
        ViewBag.IntervalFromDate = _reportInterval.FromDate;
        ViewBag.IntervalToDate = _reportInterval.ToDate;
        ViewBag.ReportInterval = (int)_localreportInterval;
        int pageNumber = page ?? 1;
        int pageSize = pagesize ?? 25;
        bool fetchOnlyActive = showingOptions == "0" || showingOptions == "1";
        // showingOptions maps as: "0" gives active only, "1" gives ShowAll plus active, "2" gives
        // neither flag, any other non-null value gives ShowAll without the active restriction.
        List<Student> allStudents = await GetStudents(user, showingOptions is not (null or "0" or "2"), fetchOnlyActive, activityType, _reportInterval, true, 0, int.MaxValue);
        // Everything is fetched with an unlimited page size, so filtering, sorting and paging
        // below happen in memory.
        IQueryable<Student> queryableStudents = allStudents.AsQueryable();



        var _categoryCodeList = await CategoryCodeProvider.GetCategoryCodesAsync();

        ViewBag.CategoryCodeList = _categoryCodeList;
        ViewBag.SelectedCategoryCode = CategoryCode ?? "All";
        // An empty value or "All" skips the category filter.
        if (!string.IsNullOrEmpty(CategoryCode) && CategoryCode != "All")
        {
            queryableStudents = queryableStudents.Where(x => x.CategoryCode == CategoryCode);
        }

        // A null or unknown sortString keeps the order returned by the provider.
        queryableStudents = sortString switch
        {
            "absence asc" => queryableStudents.OrderBy(p => p.AbsencePercent),
            "absence desc" => queryableStudents.OrderByDescending(p => p.AbsencePercent),

            "name asc" => queryableStudents.OrderBy(p => p.LastName),
            "name desc" => queryableStudents.OrderByDescending(p => p.LastName),

            "firstnames asc" => queryableStudents.OrderBy(p => p.FirstName),
            "firstnames desc" => queryableStudents.OrderByDescending(p => p.FirstName),

            "username asc" => queryableStudents.OrderBy(p => p.STUDIENR),
            "username desc" => queryableStudents.OrderByDescending(p => p.STUDIENR),

            "sli asc" => queryableStudents.OrderBy(p => p.SLI_ID),
            "sli desc" => queryableStudents.OrderByDescending(p => p.SLI_ID),

            "cpr asc" => queryableStudents.OrderBy(p => p.CPR),
            "cpr desc" => queryableStudents.OrderByDescending(p => p.CPR),

            "birthday asc" => queryableStudents.OrderBy(p => p.BirthDay),
            "birthday desc" => queryableStudents.OrderByDescending(p => p.BirthDay),

            _ => queryableStudents,
        };
        int totalUserCount = queryableStudents.Count();
        // The count is taken after filtering; page 3 with size 25 skips 50 and takes 25.
        IPagedList<Student> pList = new StaticPagedList<Student>(queryableStudents.Skip((pageNumber - 1) * pageSize).Take(pageSize), pageNumber, pageSize, totalUserCount);
        ViewBag.OnePageOfProducts = pList;
        ViewBag.SortString = sortString;
        ViewBag.ShowingOptions = showingOptions;

        return View();
    }
    [Authorize]
    public async Task<JsonResult> Search(string activityType)
    {
        // Reads the first filter value from a Kendo-style query string; blank input returns an
        // empty list without touching the database.
        var filter = Request.Query["filter[filters][0][value]"].ToString();
        var otherUserName = Request.Query["otherUserName"].ToString();

        if (string.IsNullOrWhiteSpace(filter))
        {
            return Json(new List<Student>());
        }

        User thisUser = await SqlUtil.GetUser(this);
        // Here a missing parameter yields "", which means the signed-in user, unlike Index where
        // null means that.
        User user = otherUserName == "" ? thisUser : await SqlUtil.GetUser(this, otherUserName);
        ViewBag.User = user;
        ViewBag.OriginalUser = thisUser;

        // Search always spans all time, whatever the website's default interval is.
        var _reportInterval = await WebsiteSettings.ResolveEnum(ReportIntervalEnum.AllTime, user.MobilePhone);

        filter = filter.ToLower();

        bool useCpr = Settings.WebSettings[user.WebsiteID].UseCPR;
        IEnumerable<Student> searchedList = await GetStudents(user, true, true, activityType, _reportInterval, false, 0, int.MaxValue);

        // A second load with onlyActive false adds students outside the active set; duplicates are
        // removed by SLI_ID below.
        List<Student> innDropped = await GetStudents(user, true, false, activityType, _reportInterval, false, 0, int.MaxValue);

        searchedList = searchedList.Concat(innDropped);

        // A student matches when the filter is a substring of the full name, the student number,
        // or the CPR when UseCPR is on and the birthday otherwise; DistinctBy keeps the first hit,
        // which comes from the active list.
        searchedList = searchedList.Where(p =>
        new[] {
            useCpr ? p.FullName : p.FullName,
                p.STUDIENR,
                useCpr ? p.CPR : p.BirthDay }
                .Select(s => s.ToLower()). // Set all to lower-case
                Any(s => s.Contains(filter, StringComparison.OrdinalIgnoreCase))).DistinctBy(s => s.SLI_ID); ;

        return Json(searchedList);
    }
    public async Task<List<Student>> GetStudents(User user, bool ShowAll, bool onlyActive, string activityType, ReportInterval _reportInterval,
        bool includeAbs = true, int pageIndex = 0, int pageSize = int.MaxValue)
    {
        List<Student>? myList = null;
        // Without language center features ShowAll is forced off, whatever the caller passed.
        if (!Settings.WebSettings[0].LanguageCenterFeatures) ShowAll = false;
        if (myList == null)
        {
            // Fills user.ViewAllUsersDBFieldValues before the user is handed to the provider.
            await LoadExtraGroupingCodes(user);

            myList = await StudentsProvider.GetStudentsFromDB(user, ShowAll, onlyActive, activityType, _reportInterval, includeAbs, pageIndex, pageSize);
        }
        return myList;
    }
    [Authorize]
    [HttpGet]
    public async Task<JsonResult> GetOtherUsers()
    {
        // When the feature is off, an empty list is returned and no user lookup is made.
        if (Settings.WebSettings[0].LanguageCenterFeatures)
        {
            User thisUser = await SqlUtil.GetUser(this);
            var OtherUsers = await UserProvider.GetOtherUsers(thisUser);
            return Json(OtherUsers);
        }
        return Json(new List<OtherUser>());
    }

    private async Task LoadExtraGroupingCodes(User user)
    {
        // A non-empty cached list is reused; an empty one leads to another load on each call.
        if (user.ViewAllUsersDBFieldValues is { Count: > 0 })
        {
            return;
        }

        user.ViewAllUsersDBFieldValues = new List<string>();
        // With no field configured the list stays empty, so this check runs again on the next
        // call.
        if (Settings.WebSettings[user.WebsiteID].ViewAllUsersDBField == null)
        {
            return;
        }

        string sql = @"
Select Distinct Code
From PAP_Users
Join PAP_Users_Xref_PAP_GroupingCodes on PAP_Users.ID = PAP_Users_Xref_PAP_GroupingCodes.PAP_Users_ID
Join PAP_GroupingCodes on PAP_GroupingCodes.ID = PAP_Users_Xref_PAP_GroupingCodes.PAP_GroupingCodes_ID
Where
PAP_Users_ID = @Id
";

        // DISTINCT in the query and the Contains check both keep codes unique in the list.
        await SqlUtil.ReadSql(sql, new { user.ID }, myReader =>
        {
            while (myReader.Read())
            {
                if (!user.ViewAllUsersDBFieldValues.Contains(myReader["Code"].ToString()))
                {
                    user.ViewAllUsersDBFieldValues.Add(myReader["Code"].ToString());
                }
            }
        });

        User checkThis = await SqlUtil.GetUser(this);

        // The cookie is rewritten only when the loaded user is the signed-in one, so a viewed
        // user's codes are not stored in the caller's cookie.
        if (checkThis.Username == user.Username)
        {
            SqlUtil.SerializeUserCookie(this, user);
        }
    }
}
