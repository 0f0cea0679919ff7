/*
 * Renders the student page's calendar as a Razor page typed on StudentViewModel, whose
 * ExecuteAsync writes a Kendo scheduler built with the HTML helper over TbStudentMaster items. The
 * scheduler opens on today, covers the hours 07:00 to 22:00 at 750 pixels high, cannot be edited
 * and has no all-day row. Its events are not produced here: the browser fetches them from the
 * GetMonthlyAttendance action of the Student controller and reads the Data, Total and Errors
 * members of that response. The output is written in a fixed order: two line breaks, the
 * scheduler's string from ToHtmlString, then a semicolon. Warning 1591 (missing XML documentation
 * on public members) stays off until the end of the file, so the public ExecuteAsync needs no doc
 * comment.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    #line default
    using System;
    using System.Linq.Expressions;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Security.Claims;
    using System.Text.Encodings.Web;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    #line 2 "Views\_ViewImports.cshtml"
    using System.Transactions;

    #line default
    #line hidden
    #line 3 "Views\_ViewImports.cshtml"
    using GuardianWebCore;

    #line default
    #line hidden
    #line 4 "Views\_ViewImports.cshtml"
    using GuardianWebCore.ViewModels;

    #line default
    #line hidden
    #line 5 "Views\_ViewImports.cshtml"
    using Kendo.Mvc.UI;

    #line default
    #line hidden
    #line 6 "Views\_ViewImports.cshtml"
    using X.PagedList;

    #line default
    #line hidden
    #line 7 "Views\_ViewImports.cshtml"
    using Kendo.Mvc.UI.Fluent;

    #line default
    #line hidden
    #line 8 "Views\_ViewImports.cshtml"
    using Kendo.Mvc.TagHelpers;

    #line default
    #line hidden
    #line 9 "Views\_ViewImports.cshtml"
    using UMS.Common.Net5.Controllers;

    #line default
    #line hidden
    #line 10 "Views\_ViewImports.cshtml"
    using UserMgmt;

    #line default
    #line hidden
    #line 11 "Views\_ViewImports.cshtml"
    using UMS.Common.Net5;

    #line default
    #line hidden
    #line 12 "Views\_ViewImports.cshtml"
    using UMS.Data.Controllers.Net5.ServiceLogic;

    #line default
    #line hidden
    #line 13 "Views\_ViewImports.cshtml"
    using UMS.Data.Controllers.Net5;

    #line default
    #line hidden
    #line 14 "Views\_ViewImports.cshtml"
    using UMS.Data.Controllers.Net5.Repository;

    #line default
    #line hidden
    #line 15 "Views\_ViewImports.cshtml"
    using UMS.Data.Controllers.Net5.ViewModels.AccessControl;

    #line default
    #line hidden
    #line 16 "Views\_ViewImports.cshtml"
    using UMS.Data.Controllers.Net5.ViewModels.Admin;

    #line default
    #line hidden
    #line 17 "Views\_ViewImports.cshtml"
    using UMS.Data.Controllers.Net5.ViewModels.BusManagement;

    #line default
    #line hidden
    #line 18 "Views\_ViewImports.cshtml"
    using UMS.Data.Controllers.Net5.ViewModels.Configurations;

    #line default
    #line hidden
    #line 19 "Views\_ViewImports.cshtml"
    using UMS.Data.Controllers.Net5.ViewModels.Dashboard;

    #line default
    #line hidden
    #line 20 "Views\_ViewImports.cshtml"
    using UMS.Data.Controllers.Net5.ViewModels.Drivers;

    #line default
    #line hidden
    #line 21 "Views\_ViewImports.cshtml"
    using UMS.Data.Controllers.Net5.ViewModels.Employees;

    #line default
    #line hidden
    #line 22 "Views\_ViewImports.cshtml"
    using UMS.Data.Controllers.Net5.ViewModels.Extensions;

    #line default
    #line hidden
    #line 23 "Views\_ViewImports.cshtml"
    using UMS.Data.Controllers.Net5.ViewModels.GrbTemplates;

    #line default
    #line hidden
    #line 24 "Views\_ViewImports.cshtml"
    using UMS.Data.Controllers.Net5.ViewModels.GuardianMobileInbox;

    #line default
    #line hidden
    #line 25 "Views\_ViewImports.cshtml"
    using UMS.Data.Controllers.Net5.ViewModels.KidsMeals;

    #line default
    #line hidden
    #line 26 "Views\_ViewImports.cshtml"
    using UMS.Data.Controllers.Net5.ViewModels.KidsMealsConfig;

    #line default
    #line hidden
    #line 27 "Views\_ViewImports.cshtml"
    using UMS.Data.Controllers.Net5.ViewModels.LiveTracker;

    #line default
    #line hidden
    #line 28 "Views\_ViewImports.cshtml"
    using UMS.Data.Controllers.Net5.ViewModels.Reports;

    #line default
    #line hidden
    #line 29 "Views\_ViewImports.cshtml"
    using UMS.Data.Controllers.Net5.ViewModels.Routes;

    #line default
    #line hidden
    #line 30 "Views\_ViewImports.cshtml"
    using UMS.Data.Controllers.Net5.ViewModels.School;

    #line default
    #line hidden
    #line 31 "Views\_ViewImports.cshtml"
    using UMS.Data.Controllers.Net5.ViewModels.School.Reports;

    #line default
    #line hidden
    #line 32 "Views\_ViewImports.cshtml"
    using UMS.Data.Controllers.Net5.ViewModels.Scoring;

    #line default
    #line hidden
    #line 33 "Views\_ViewImports.cshtml"
    using UMS.Data.Controllers.Net5.ViewModels.StudentDriverMonitoring;

    #line default
    #line hidden
    #line 34 "Views\_ViewImports.cshtml"
    using UMS.Data.Controllers.Net5.ViewModels.StudentGrbJourney;

    #line default
    #line hidden
    #line 35 "Views\_ViewImports.cshtml"
    using UMS.Data.Controllers.Net5.ViewModels.Students;

    #line default
    #line hidden
    #line 36 "Views\_ViewImports.cshtml"
    using UMS.Data.Controllers.Net5.ViewModels.Stundets;

    #line default
    #line hidden
    #line 37 "Views\_ViewImports.cshtml"
    using UMS.Data.Controllers.Net5.ViewModels.Theme;

    #line default
    #line hidden
    #line 38 "Views\_ViewImports.cshtml"
    using UMS.Data.Controllers.Net5.ViewModels.Transport;

    #line default
    #line hidden
    #line 39 "Views\_ViewImports.cshtml"
    using UMS.Data.Controllers.Net5.ViewModels.TrpTransportation;

    #line default
    #line hidden
    #line 40 "Views\_ViewImports.cshtml"
    using UMS.Data.Controllers.Net5.ViewModels.Users;

    #line default
    #line hidden
    #line 41 "Views\_ViewImports.cshtml"
    using UMS.Data.Controllers.Net5.ViewModels.Visitor;

    #line default
    #line hidden
    #line 42 "Views\_ViewImports.cshtml"
    using UMS.Data.Controllers.Net5.ViewModels.Vehicles;

    #line default
    #line hidden
    #line 43 "Views\_ViewImports.cshtml"
    using UMS.Data.Controllers.Net5.ViewModels.VehicleParam;

    #line default
    #line hidden
    #line 44 "Views\_ViewImports.cshtml"
    using UMS.Data.Controllers.Net5.ViewModels.VehicleAlertReport;

    #line default
    #line hidden
    #line 45 "Views\_ViewImports.cshtml"
    using UMS.Data.Controllers.Net5.ViewModels.VehicleAttachments;

    #line default
    #line hidden
    #line 46 "Views\_ViewImports.cshtml"
    using UMS.Data.Controllers.Net5.ViewModels.VehicleInspectionReport;

    #line default
    #line hidden
    #line 47 "Views\_ViewImports.cshtml"
    using UMS.Data.Controllers.Net5.ViewModels.Vendors;

    #line default
    #line hidden
    #line 48 "Views\_ViewImports.cshtml"
    using UMS.Data.Models.Net5;

    #line default
    #line hidden
    #line 49 "Views\_ViewImports.cshtml"
    using Kendo.Mvc.TagHelpers;

    #line default
    #line hidden
    #line 2 "Views\Student\Index.cshtml"
    using Microsoft.AspNetCore.Http;

    #line default
    #line hidden
#nullable restore
#line 1 "Views\Student\Index.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 2 "Views\Student\Index.cshtml"
using System.Data.SqlClient;

#line default
#line hidden
#nullable disable
#nullable restore
#line 3 "Views\Student\Index.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 4 "Views\Student\Index.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 5 "Views\Student\Index.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 6 "Views\Student\Index.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 7 "Views\Student\Index.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 8 "Views\Student\Index.cshtml"
using System.Numerics;

#line default
#line hidden
#nullable disable
#nullable restore
#line 9 "Views\Student\Index.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 10 "Views\Student\Index.cshtml"
using System.Security.Policy;

#line default
#line hidden
#nullable disable
#nullable restore
#line 11 "Views\Student\Index.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 12 "Views\Student\Index.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 13 "Views\Student\Index.cshtml"
using static Kendo.Mvc.UI.ValidationType;

#line default
#line hidden
#nullable disable
#nullable restore
#line 14 "Views\Student\Index.cshtml"
using System.ComponentModel.DataAnnotations;

#line default
#line hidden
#nullable disable
#nullable restore
#line 15 "Views\Student\Index.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 16 "Views\Student\Index.cshtml"
using UMS.Common.Net5;

#line default
#line hidden
#nullable disable
#nullable restore
#line 17 "Views\Student\Index.cshtml"
using UMS.Common.Net5.Controllers;

#line default
#line hidden
#nullable disable
#nullable restore
#line 18 "Views\Student\Index.cshtml"
using UMS.Data.Controllers.Net5.ViewModels.Reports;

#line default
#line hidden
#nullable disable
#nullable restore
#line 19 "Views\Student\Index.cshtml"
using UMS.Data.Controllers.Net5.Repository;

#line default
#line hidden
#nullable disable
#nullable restore
#line 20 "Views\Student\Index.cshtml"
using UMS.Data.Controllers.Net5.ServiceLogic;

#line default
#line hidden
#nullable disable
#nullable restore
#line 21 "Views\Student\Index.cshtml"
using UMS.Data.Controllers.Net5;

#line default
#line hidden
#nullable disable
#nullable restore
#line 22 "Views\Student\Index.cshtml"
using UMS.Data.Controllers.Net5.ViewModels.Admin;

#line default
#line hidden
#nullable disable
#nullable restore
#line 23 "Views\Student\Index.cshtml"
using UMS.Data.Controllers.Net5.ViewModels.Drivers;

#line default
#line hidden
#nullable disable
#nullable restore
#line 24 "Views\Student\Index.cshtml"
    using UMS.Data.Controllers.Net5.ViewModels.Extensions;

#line default
#line hidden
#nullable disable
#nullable restore
#line 25 "Views\Student\Index.cshtml"
    using UMS.Data.Controllers.Net5.ViewModels.StudentGrbJourney;

#line default
#line hidden
#nullable disable
#nullable restore
#line 26 "Views\Student\Index.cshtml"
using UMS.Data.Controllers.Net5.ViewModels.Stundets;

#line default
#line hidden
#nullable disable
#line default
#line hidden
#nullable disable
#nullable restore
#line 27 "Views\Student\Index.cshtml"
using UMS.Data.Controllers.Net5.ViewModels.VehicleInspectionReport;

#line default
#line hidden
#nullable disable
#nullable restore
#line 28 "Views\Student\Index.cshtml"
using System.Threading.Tasks;

#line default
#line hidden
#nullable disable
#nullable restore
#line 29 "Views\Student\Index.cshtml"
using Microsoft.AspNetCore.Http;

#line default
#line hidden
#nullable disable
#nullable restore
#line 30 "Views\Student\Index.cshtml"
using System.Transactions;

#line default
#line hidden
#nullable disable
#nullable restore
#line 31 "Views\Student\Index.cshtml"
using UMS.Data.Controllers.Net5.ViewModels.TrpTransportation;

#line default
#line hidden
#nullable disable
#nullable restore
#line 32 "Views\Student\Index.cshtml"
using Microsoft.AspNetCore.Http.Extensions;

#line default
#line hidden
#nullable disable
#nullable restore
#line 33 "Views\Student\Index.cshtml"
using UMS.Data.Controllers.Net5.ViewModels.Vehicles;

#line default
#line hidden
#nullable disable
#nullable restore
#line 34 "Views\Student\Index.cshtml"
using UMS.Data.Controllers.Net5.ViewModels.Employees;

#line default
#line hidden
#nullable disable
#nullable restore
#line 35 "Views\Student\Index.cshtml"
using UMS.Data.Controllers.Net5.ViewModels.Dashboard;

#line default
#line hidden
#nullable disable
#nullable restore
#line 36 "Views\Student\Index.cshtml"
using UMS.Data.Controllers.Net5.ViewModels.BusManagement;

#line default
#line hidden
#nullable disable
#nullable restore
#line 37 "Views\Student\Index.cshtml"
using UMS.Data.Controllers.Net5.ViewModels.StudentDriverMonitoring;

#line default
#line hidden
#nullable disable
#nullable restore
#line 38 "Views\Student\Index.cshtml"
using UMS.Data.Controllers.Net5.ViewModels.VehicleAlertReport;

#line default
#line hidden
#nullable disable
#nullable restore
#line 39 "Views\Student\Index.cshtml"
using UMS.Data.Controllers.Net5.ViewModels.LiveTracker;

#line default
#line hidden
#nullable disable
#nullable restore
#line 40 "Views\Student\Index.cshtml"
using UMS.Data.Controllers.Net5.ViewModels.GuardianMobileInbox;

#line default
#line hidden
#nullable disable
#nullable restore
#line 41 "Views\Student\Index.cshtml"
using UMS.Data.Controllers.Net5.ViewModels.KidsMeals;

#line default
#line hidden
#nullable disable
#nullable restore
#line 42 "Views\Student\Index.cshtml"
using UMS.Data.Controllers.Net5.ViewModels.KidsMealsConfig;

#line default
#line hidden
#nullable disable
#nullable restore
#line 43 "Views\Student\Index.cshtml"
using UMS.Data.Controllers.Net5.ViewModels.Routes;

#line default
#line hidden
#nullable disable
#nullable restore
#line 44 "Views\Student\Index.cshtml"
using UMS.Data.Controllers.Net5.ViewModels.Transport;

#line default
#line hidden
#nullable disable
#nullable restore
#line 45 "Views\Student\Index.cshtml"
using UMS.Data.Controllers.Net5.ViewModels.Users;

#line default
#line hidden
#nullable disable
#nullable restore
#line 46 "Views\Student\Index.cshtml"
using UMS.Data.Controllers.Net5.ViewModels.Visitor;

#line default
#line hidden
#nullable disable
#nullable restore
#line 47 "Views\Student\Index.cshtml"
using UMS.Data.Controllers.Net5.ViewModels.Vehicles;

#line default
#line hidden
#nullable disable
#nullable restore
#line 48 "Views\Student\Index.cshtml"
using UMS.Data.Controllers.Net5.ViewModels.VehicleParam;

#line default
#line hidden
#nullable disable
#nullable restore
#line 49 "Views\Student\Index.cshtml"
using UMS.Data.Controllers.Net5.ViewModels.Vendors;

#line default
#line hidden
#nullable disable
#nullable restore
#line 50 "Views\Student\Index.cshtml"
using UMS.Data.Models.Net5;

#line default
#line hidden
#nullable disable
#nullable restore
#line 51 "Views\Student\Index.cshtml"
using UMS.Data.Controllers.Net5.ViewModels.Configurations;

#line default
#line hidden
#nullable disable
#nullable restore
#line 52 "Views\Student\Index.cshtml"
using UMS.Data.Controllers.Net5.ViewModels.Theme;

#line default
#line hidden
#nullable disable
#nullable restore
#line 53 "Views\Student\Index.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 54 "Views\Student\Index.cshtml"
using Microsoft.Extensions.FileProviders;

#line default
#line hidden
#nullable disable
#nullable restore
#line 55 "Views\Student\Index.cshtml"
using X.PagedList.Mvc.Core.Common;

#line default
#line hidden
#nullable disable
#nullable restore
#line 56 "Views\Student\Index.cshtml"
using UMS.Data.Controllers.Net5.ViewModels.School;

#line default
#line hidden
#nullable disable
    /// <summary>
    /// Records the view path as this compiled item's Identifier, which the Razor runtime matches
    /// when the Student Index view is requested. CreateNewOnMetadataUpdate makes a hot-reload edit
    /// replace the type with a new one rather than patch this class in place.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Student/Index.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Student_Index : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<GuardianWebCore.ViewModels.StudentViewModel>
    {
        #pragma warning disable 1998
        /// <summary>
        /// The view engine calls this to write the page body. Nothing in it is awaited, so it runs
        /// synchronously, and warning 1998 (async method without await) is switched off around it
        /// for that reason. The model is never read here; the only per-request input is Url, which
        /// builds the data source address from the current request's routing.
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            // Leading whitespace only: two CRLF pairs go out before the scheduler string. Removing
            // or changing them alters the HTML text, not the widget.
            WriteLiteral("\r\n\r\n");
            // Name("calendar") becomes the element id that client script uses to find the widget.
            // Editable(false) stops events being created, moved or deleted in the browser.
            // ShowWorkHours(true) opens the day and week views in business-hours mode. Only the
            // time of day in StartTime and EndTime bounds the grid, so 07:00 to 22:00 gives
            // fifteen one-hour rows. Url.Action builds the read address from the Student
            // controller's GetMonthlyAttendance action. The schema names the response members
            // holding the event list, the total count and any errors. If the events arrive under
            // another key, the calendar shows nothing.
            Write(
#nullable restore
#line 61 "Views\Student\Index.cshtml"
 Html.Kendo().Scheduler<UMS.Data.Models.Net5.TbStudentMaster>()
            .Name("calendar")
            .Date(DateTime.Today)
            .StartTime(new DateTime(2026, 05, 20, 07, 00, 00))
            .EndTime(new DateTime(2026, 05, 20, 22, 00, 00))
            .Height(750)
            .Editable(false)
            .ShowWorkHours(true)
            .AllDaySlot(false)
            .Views(views =>
            {
                // Month view: one cell per day of the month containing the scheduler's Date, which
                // is today because Date is set to DateTime.Today.
                views.MonthView();
                // Day view, given Selected(true). Its hours are the StartTime to EndTime span
                // above, narrowed at first to business hours because ShowWorkHours is true.
                views.DayView(dayView => dayView.Selected(true));
                // Week view, also given Selected(true). It shows seven columns over the same 07:00
                // to 22:00 span, starting from the week that contains today.
                views.WeekView(weekView => weekView.Selected(true));
                // Work week view: by Kendo's defaults, Monday to Friday of the week containing the
                // current date, with the same hours as the week view.
                views.WorkWeekView();
                // Agenda view: a list of events running forward from the current date rather than
                // a time grid, useful when the day and week grids are too dense to read.
                views.AgendaView();
            })
            .DataSource(d => d.Read(read => read.Url(Url.Action("GetMonthlyAttendance", "Student"))).Schema(schema => schema
                                                                                                                           .Data("Data")
                                                                                                                           .Total("Total")
                                                                                                                           .Errors("Errors")
                                                                                                                       )
                       ).ToHtmlString()

#line default
#line hidden
#nullable disable
            );
            // A literal semicolon is written as page text straight after the scheduler output. It
            // is part of the HTML body, not of any script.
            WriteLiteral(";");
        }
        #pragma warning restore 1998
    }
}
namespace Microsoft.AspNetCore.Razor.TagHelpers
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Threading.Tasks;
    using global::Microsoft.AspNetCore.Mvc;
    using global::Microsoft.AspNetCore.Mvc.Rendering;
    using global::Microsoft.AspNetCore.Mvc.ViewFeatures;
}
#pragma warning restore 1591
