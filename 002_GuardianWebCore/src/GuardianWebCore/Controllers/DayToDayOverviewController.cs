/*
 * Serves the day-to-day overview page and the JSON data behind it. Index fills the ViewBag with
 * the viewed user (the caller, or another user chosen by name), the resolved report interval, the
 * activity type list and selection, the other users and the logo. GetOverview resolves the
 * interval the same way for a named user and loads that user's students for the chosen activity
 * type. It then builds their student days from the site's SQL sentence, filtered by activity type.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using GuardianWebCore.Utils;
using GuardianWebCore.Models;
using GuardianWebCore.Providers;
using static GuardianWebCore.Settings;
using UMS.Data.Controllers.Absence.Generators;
using System.Collections.Generic;
using UMS.Data.Models.Absence;
using UMS.Data.Models.Absence.Students;
using Microsoft.AspNetCore.Authorization;

namespace GuardianWebCore.Controllers
{
    public class DayToDayOverviewController : Controller
    {
        /// <summary>
        /// Shows the main overview
        /// </summary>
        public async Task<IActionResult> Index(string otherUsername, string activityType, ReportIntervalEnum? reportInterval, string fromDate, string toDate)
        {
            // The Danish culture sets the month names formatted below. It also sets how
            // Convert.ToDateTime parses the fromDate and toDate strings.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("da-DK");
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("da-DK");
            // This checks settings entry 0, not the viewed user's website. When the feature is
            // off, the view is rendered with no ViewBag data at all.
            if (!WebSettings[0].LanguageCenterFeatures)
            {
                return View();
            }

            User thisUser = await SqlUtil.GetUser(this);
            // A null otherUsername means callers view their own overview. ViewBag keeps both users
            // so the view can tell the logged-in user from the one shown.
            User user = otherUsername == null ? thisUser : await SqlUtil.GetUser(this, otherUsername);
            ViewBag.User = user;
            ViewBag.OriginalUser = thisUser;

            ReportInterval _reportInterval;
            // An interval given in the query wins. Otherwise the default of the viewed user's
            // website is used.
            ReportIntervalEnum _reportIntervalEnum = reportInterval == null ? WebSettings[user.WebsiteID].ReportIntervalEnum : (ReportIntervalEnum)reportInterval;

            if (_reportIntervalEnum == ReportIntervalEnum.Range)
            {
                // Range uses explicit dates. An empty fromDate defaults to one month before today
                // and an empty toDate to today. These defaults are formatted and reparsed in the
                // current culture, so they round-trip.
                _reportInterval = new ReportInterval
                {
                    FromDate = Convert.ToDateTime(string.IsNullOrEmpty(fromDate) ? DateTime.Today.AddMonths(-1).ToString() : fromDate),
                    ToDate = Convert.ToDateTime(string.IsNullOrEmpty(toDate) ? DateTime.Today.ToString() : toDate),
                    Type = ReportIntervalEnum.Range
                };
            }
            else
            {
                // Other interval kinds are turned into concrete from and to dates by
                // WebsiteSettings, given the user's mobile phone.
                _reportInterval = await WebsiteSettings.ResolveEnum(_reportIntervalEnum, user.MobilePhone);
            }

            var activityTypesList = await ActivityProvider.GetActivityTypesAsync();
            ViewBag.ActivityTypeList = activityTypesList.OrderBy(p => p.ActivityType);
            // DU is preselected only if the type list contains it in any letter case. Otherwise
            // All is used.
            string defaultActivityType = activityTypesList.Any(x => x.ActivityType.Equals("DU", StringComparison.OrdinalIgnoreCase)) ? "DU" : "All";

            if (Settings.WebSettings[0].LanguageCenterFeatures)
            {
                ViewBag.SelectedActivityType = activityType ?? defaultActivityType;
                if (activityType == null)
                {
                    activityType = defaultActivityType;
                }
            }
            else
            {
                ViewBag.SelectedActivityType = activityType ?? "All";
                if (activityType == null)
                {
                    activityType = "All";
                }
            }

            // MMMM writes the full month name in the current culture, which is Danish here.
            ViewBag.IntervalFromDate = _reportInterval.FromDate.ToString("dd/MMMM/yyyy");
            ViewBag.IntervalToDate = _reportInterval.ToDate.ToString("dd/MMMM/yyyy");
            ViewBag.ReportInterval = (int)_reportIntervalEnum;
            ViewBag.useDebug = false;

            // The user picker is built around the logged-in user, not the one being viewed.
            var otherusers = await UserProvider.GetOtherUsers(thisUser);
            ViewBag.OtherUsersList = otherusers.OrderBy(p => p.ShownName);

            ViewBag.Logo = WebSettings[user.WebsiteID].LogoFileName;
       
            return View();
        }

        /// <summary>
        /// Gets the data needed for the list.
        /// </summary>
        /// <param name="username">The username</param>
        /// <param name="activityType">The activity</param>
        /// <param name="reportInterval">The report interval</param>
        /// <param name="showingOptions">Wheter to show students</param>
        /// <returns>The students' days serialized to JSON.</returns>
        [Authorize]
        public async Task<JsonResult> GetOverview([FromQuery(Name = "otherUserName")] string username, string activityType, ReportIntervalEnum? reportInterval, string fromDate, string toDate, string showingOptions = "0")
        {
            // The user comes only from the otherUserName query value. Unlike Index, there is no
            // fallback to the caller.
            User user = await SqlUtil.GetUser(this, username);
            WebsiteSettings guardianSettings = WebSettings[user.WebsiteID];

            // The interval is resolved as in Index, but the culture is not set here. Date strings
            // are parsed with whatever culture the request thread has.
            ReportIntervalEnum _reportInteval = reportInterval == null ? WebSettings[user.WebsiteID].ReportIntervalEnum : (ReportIntervalEnum)reportInterval;

            ReportInterval _reportInterval;

            if (_reportInteval == ReportIntervalEnum.Range)
            {
                _reportInterval = new ReportInterval
                {
                    FromDate = Convert.ToDateTime(string.IsNullOrEmpty(fromDate) ? DateTime.Today.AddMonths(-1).ToString() : fromDate),
                    ToDate = Convert.ToDateTime(string.IsNullOrEmpty(toDate) ? DateTime.Today.ToString() : toDate),
                    Type = ReportIntervalEnum.Range
                };
            }
            else
            {
                _reportInterval = await WebsiteSettings.ResolveEnum(_reportInteval, user.MobilePhone);
            }

            // Get students
            List<Student> students = await StudentsProvider.GetStudentsFromDB(user,
                                                                              showingOptions == "1",
                                                                              true,
                                                                              activityType != null ? activityType : "",
                                                                              _reportInterval,
                                                                              withImg: false,
                                                                              0,
                                                                              int.MaxValue);

            var connCreator = new SqlUtil.ConnectionCreator();
            // The activity filter is inserted into the site's SQL sentence. Here activityType may
            // still be null, while the student query above received an empty string instead.
            var sqlSentence = StudentsProvider.InjectActivityTypeFilterInline(guardianSettings.SQLSentence, activityType);
            using (var conn = await connCreator.GetConnection())
            {
                // Only the students' SLI_IDs are passed on. The filtered SQL is evaluated for them
                // between the interval's from and to dates on the open connection.
                var allStudentDays = StudentDaysGenerator.GenerateStudentDays(conn, students.Select(x => x.SLI_ID).ToList(), _reportInterval.FromDate, _reportInterval.ToDate, sqlSentence);
                return Json(allStudentDays);
            }
        }
    }
}
