/*
 * Renders the day-to-day overview page: a settings panel with caseworker, activity type and report
 * interval drop-downs, a hidden pair of Kendo date pickers for a custom range, and an empty
 * container that a client script fills with the report. ExecuteAsync writes the markup in document
 * order and builds each select list from ViewBag values that the controller must supply
 * beforehand. The inline script turns every settings change into a full page reload of the Index
 * action, with the current choices in the query string. After load, it fills the date pickers from
 * ViewBag and hands the GetOverview and Student URLs to the report script loaded in the Head
 * section.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net.Http;
    using System.Text.Encodings.Web;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Localization;
    using Microsoft.AspNetCore.Mvc.Razor;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Razor;
    using Microsoft.AspNetCore.Razor.Runtime.TagHelpers;
    using System.Collections;
    using GuardianWebCore;
    using UMS.Data.Models.Absence;
    using UMS.Common;
    using GuardianWebCore.Models;
    using GuardianWebCore.Controllers;
    using GuardianWebCore.Providers;
    using UMS.Data.Controllers;
    using UMS.Data.Models;
    using X.PagedList;
    using Telerik.Documents.Flow.FormatProviders.Pdf;
    using Telerik.Documents.Flow.Model;
    using Telerik.Documents.Primitives;
    using Microsoft.AspNetCore.Http;
    using System.Data;
    using System.Threading;
    using System.Net.Http.Headers;
    using Kendo.Mvc.UI;
    using Kendo.Mvc.Extensions;
    using System.Text.Json;
    using Telerik.Documents.Primitives;

#line 1 "C:\\Repositories\\guardian_web.net5\\GuardianWebCore\\Views\\DayToDayOverview\\Index.cshtml"
using UMS.Common;

#line default
#line hidden
    using Kendo.Mvc.UI;

#line 2 "C:\\Repositories\\guardian_web.net5\\GuardianWebCore\\Views\\DayToDayOverview\\Index.cshtml"
using Kendo.Mvc.UI;

#line default
#line hidden
    using UMS.Data.Models.Absence;

#line 3 "C:\\Repositories\\guardian_web.net5\\GuardianWebCore\\Views\\DayToDayOverview\\Index.cshtml"
using UMS.Data.Models.Absence;

#line default
#line hidden
    using System.Linq;

#line 4 "C:\\Repositories\\guardian_web.net5\\GuardianWebCore\\Views\\DayToDayOverview\\Index.cshtml"
using System.Linq;

#line default
#line hidden
#line 5 "C:\\Repositories\\guardian_web.net5\\GuardianWebCore\\Views\\DayToDayOverview\\Index.cshtml"
using GuardianWebCore.Providers;

#line default
#line hidden
#line 6 "C:\\Repositories\\guardian_web.net5\\GuardianWebCore\\Views\\DayToDayOverview\\Index.cshtml"

#line default
#line hidden
#line 7 "C:\\Repositories\\guardian_web.net5\\GuardianWebCore\\Views\\DayToDayOverview\\Index.cshtml"

#line default
#line hidden
#line 8 "C:\\Repositories\\guardian_web.net5\\GuardianWebCore\\Views\\DayToDayOverview\\Index.cshtml"
using GuardianWebCore.Controllers;

#line default
#line hidden
#line 9 "C:\\Repositories\\guardian_web.net5\\GuardianWebCore\\Views\\DayToDayOverview\\Index.cshtml"
using UMS.Data.Controllers;

#line default
#line hidden
#line 10 "C:\\Repositories\\guardian_web.net5\\GuardianWebCore\\Views\\DayToDayOverview\\Index.cshtml"

#line default
#line hidden
#line 11 "C:\\Repositories\\guardian_web.net5\\GuardianWebCore\\Views\\DayToDayOverview\\Index.cshtml"

#line default
#line hidden
#line 12 "C:\\Repositories\\guardian_web.net5\\GuardianWebCore\\Views\\DayToDayOverview\\Index.cshtml"

#line default
#line hidden
#line 13 "C:\\Repositories\\guardian_web.net5\\GuardianWebCore\\Views\\DayToDayOverview\\Index.cshtml"

#line default
#line hidden
#line 14 "C:\\Repositories\\guardian_web.net5\\GuardianWebCore\\Views\\DayToDayOverview\\Index.cshtml"

#line default
#line hidden
#line 15 "C:\\Repositories\\guardian_web.net5\\GuardianWebCore\\Views\\DayToDayOverview\\Index.cshtml"
using Telerik.Documents.Primitives;

#line default
#line hidden
#line 16 "C:\\Repositories\\guardian_web.net5\\GuardianWebCore\\Views\\DayToDayOverview\\Index.cshtml"
using GuardianWebCore.Models;

#line default
#line hidden
#nullable restore
    // Ties this page class to its view path, so MVC can locate it when the DayToDayOverview Index
    // view is requested.
    [Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/DayToDayOverview/Index.cshtml")]
    #nullable restore
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_DayToDayOverview_Index : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<object>
    {
        /// <summary>
        /// Name of the first date picker; it becomes the element id that the inline script reads
        /// with getElementById("fromDate").
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("name", "fromDate", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// Shared by both date pickers: two-digit day, full month name and four-digit year,
        /// separated by slashes, with month names following the culture set on each picker.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_1 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("format", "dd/MMMM/yyyy", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// Plain HTML attribute copied onto the from-date picker as its tooltip title; the picker
        /// itself does not interpret it.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_2 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("data-bs-title", new global::Microsoft.AspNetCore.Html.HtmlString("Fra dato"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// Name of the second date picker, read by the script as getElementById("toDate").
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_3 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("name", "toDate", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// Tooltip title for the to-date picker, added as a plain HTML attribute like the one for
        /// the from-date picker.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_4 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("data-bs-title", new global::Microsoft.AspNetCore.Html.HtmlString("Til dato"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        #line hidden
        #pragma warning disable 0649
        /// <summary>
        /// Holds the context of the tag helper being rendered; Begin assigns it and End resets it,
        /// so it is only meaningful between those two calls.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        #pragma warning restore 0649
        /// <summary>
        /// Runs the tag helpers registered on the current execution context; one instance serves
        /// both date pickers.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        #pragma warning disable 0169
        /// <summary>
        /// Receives the rendered culture text between BeginWriteTagHelperAttribute and
        /// EndWriteTagHelperAttribute before it is copied onto a picker.
        /// </summary>
        private string __tagHelperStringValueBuffer;
        #pragma warning restore 0169
        /// <summary>
        /// Backing field for the lazily created scope manager; it stays null until the first date
        /// picker is rendered.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __tagHelperScopeManager
        {
            get
            {
                // Creates the manager on first access and wires it to this page's writing-scope
                // methods, so tag helper child content is captured instead of written straight to
                // the response.
                if (__backed__tagHelperScopeManager == null)
                {
                    __backed__tagHelperScopeManager = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager(StartTagHelperWritingScope, EndTagHelperWritingScope);
                }
                return __backed__tagHelperScopeManager;
            }
        }
        /// <summary>
        /// One field is reused for both pickers; each rendering reassigns it, so it refers to the
        /// to-date picker once the second block has run.
        /// </summary>
        private global::Kendo.Mvc.TagHelpers.DatePickerTagHelper __Kendo_Mvc_TagHelpers_DatePickerTagHelper;
        #pragma warning disable 1998
        #nullable restore
        /// <summary>
        /// Writes the whole page in order: Head section, settings panel, report panel, then the
        /// script, whose embedded URLs and values are resolved on the server during this call.
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
#nullable restore
#line 24 "C:\\Repositories\\guardian_web.net5\\GuardianWebCore\\Views\\DayToDayOverview\\Index.cshtml"
  
    // Culture name of the request thread, used for both pickers and for kendo.culture in the
    // script, so the server-side and client-side date formats agree; it must be read before any of
    // those uses.
    string culture = System.Threading.Thread.CurrentThread.CurrentCulture.ToString();

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n");
            // Head is only registered here; its body runs when the layout renders the section, and
            // it chooses which script and stylesheet to emit.
            DefineSection("Head", async() => {
                WriteLiteral("\r\n");
#nullable restore
#line 28 "C:\\Repositories\\guardian_web.net5\\GuardianWebCore\\Views\\DayToDayOverview\\Index.cshtml"
     // ViewBag.useDebug must be a bool set by the controller; this branch and the next test
     // opposite values, so exactly one of them writes a script tag.
     if (!ViewBag.useDebug)
    {

#line default
#line hidden
#nullable disable
                WriteLiteral("        <script");
                BeginWriteAttribute("src", " src=\"", 194, "\"", 240, 1);
#nullable restore
#line 30 "C:\\Repositories\\guardian_web.net5\\GuardianWebCore\\Views\\DayToDayOverview\\Index.cshtml"
// Url.Content turns the leading tilde into the application's base path, so the script path holds
// when the app runs under a virtual directory.
WriteAttributeValue("", 200, Url.Content("~/scripts/guardian-da.js"), 200, 40, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                // MainCssLink is only emitted outside debug mode; in debug mode the page gets no
                // guardian stylesheet from this section.
                WriteLiteral("></script>\r\n        <link id=\"MainCssLink\"");
                BeginWriteAttribute("href", " href=\"", 283, "\"", 324, 1);
#nullable restore
#line 31 "C:\\Repositories\\guardian_web.net5\\GuardianWebCore\\Views\\DayToDayOverview\\Index.cshtml"
WriteAttributeValue("", 290, Url.Content("~/css/guardian.css"), 290, 34, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(" rel=\"stylesheet\" />\r\n");
#nullable restore
#line 32 "C:\\Repositories\\guardian_web.net5\\GuardianWebCore\\Views\\DayToDayOverview\\Index.cshtml"
    }

#line default
#line hidden
#nullable disable
#nullable restore
#line 33 "C:\\Repositories\\guardian_web.net5\\GuardianWebCore\\Views\\DayToDayOverview\\Index.cshtml"
     if (ViewBag.useDebug)
    {

#line default
#line hidden
#nullable disable
                WriteLiteral("        <script");
                BeginWriteAttribute("src", " src=\"", 404, "\"", 468, 1);
#nullable restore
#line 35 "C:\\Repositories\\guardian_web.net5\\GuardianWebCore\\Views\\DayToDayOverview\\Index.cshtml"
// The absolute URL is passed through unchanged by Url.Content; in debug mode the report script
// comes from a separate development server instead of the bundled file.
WriteAttributeValue("", 410, Url.Content("https://localhost:3000/static/js/bundle.js"), 410, 58, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral("></script>\r\n");
#nullable restore
#line 36 "C:\\Repositories\\guardian_web.net5\\GuardianWebCore\\Views\\DayToDayOverview\\Index.cshtml"
    }

#line default
#line hidden
#nullable disable
            }
            );
#nullable restore
#line 39 "C:\\Repositories\\guardian_web.net5\\GuardianWebCore\\Views\\DayToDayOverview\\Index.cshtml"
 ViewBag.Title = "Dag for dag overblik";

#line default
#line hidden
#nullable disable
            // Opens the left settings column; the picker widths are all set to 100% so they fill
            // this narrow column.
            WriteLiteral("<div class=\"row\">\r\n    <div class=\"col-sm-2\">\r\n        <div class=\"panel\">\r\n            <div class=\"panel-heading\">\r\n                Indstillinger\r\n            </div>\r\n            <div class=\"panel-body\">\r\n                <div class=\"form-group\">\r\n                    <label for=\"exampleInputEmail1\">Sagsbehandler</label>\r\n                    <div class=\"pickuserdropdown\">\r\n");
#nullable restore
#line 52 "C:\\Repositories\\guardian_web.net5\\GuardianWebCore\\Views\\DayToDayOverview\\Index.cshtml"
                         // ViewBag.OtherUsersList must hold an IEnumerable of OtherUser; if it is
                         // missing or of another type, the cast yields null and the following
                         // Select cannot proceed.
                         var otherUsersList = ViewBag.OtherUsersList as IEnumerable<OtherUser>;
                        // Lazy projection; it is enumerated twice on the next line, once for the
                        // full count and once for the distinct count.
                        var otherUsersListTextRenderSelectTwo = otherUsersList.Select(li => li.ShownName);

                        // True when any display name repeats, e.g. names Anne, Bo, Anne give a
                        // count of 3 against a distinct count of 2.
                        var hasDuplicateNames = otherUsersListTextRenderSelectTwo.Count() != otherUsersListTextRenderSelectTwo.Distinct().Count();

                        // With duplicates every entry reads "ShownName - UserName" (Anne with user
                        // name ab gives "Anne - ab", a blank name gives just "ab"); otherwise only
                        // ShownName shows. The entry matching ViewBag.User.Username is
                        // preselected, and the list is sorted by this displayed text.
                        var otherUserSelectedList = otherUsersList.Select(item => new SelectListItem
                        {
                            Text = hasDuplicateNames ? (String.IsNullOrWhiteSpace(item.ShownName) ? "" : item.ShownName + " - ") + item.UserName : item.ShownName,
                            Value = item.UserName,
                            Selected = (ViewBag.User.Username == item.UserName) ? true : false
                        }).OrderBy(x => x.Text).ToList();

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n\r\n                        ");
#nullable restore
#line 62 "C:\\Repositories\\guardian_web.net5\\GuardianWebCore\\Views\\DayToDayOverview\\Index.cshtml"
                   // The name userpicker also becomes the element id, which onOtherUserChange and
                   // onParamsChange read; changing the selection reloads the page for that
                   // caseworker.
                   Write(Html.DropDownList("userpicker", otherUserSelectedList, new {@class = "form-control", Width = "100%", onchange = "onOtherUserChange()" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                        <small class=\"form-text text-muted\">Du kan enten hente rapporter for dig selv eller en anden sagsbehandler.</small>\r\n                    </div>\r\n                </div>\r\n                <div class=\"form-group\">\r\n");
#nullable restore
#line 66 "C:\\Repositories\\guardian_web.net5\\GuardianWebCore\\Views\\DayToDayOverview\\Index.cshtml"
                    
                        // Builds one option per entry in ViewBag.ActivityTypeList, using the
                        // entry's ActivityType as both text and value, and preselecting the one
                        // equal to ViewBag.SelectedActivityType.
                        var actitvityTypeSelected = new List<SelectListItem>();
                        foreach (var item in ViewBag.ActivityTypeList)
                        {

                            actitvityTypeSelected.Add(new SelectListItem
                            {
                                Text = item.ActivityType,
                                Value = item.ActivityType,
                                Selected = (ViewBag.SelectedActivityType == item.ActivityType) ? true : false
                            });
                        }

                        // Puts an "All" option first, with "All" as its value; it is preselected
                        // when no activity type was chosen or "All" was, so the drop-down always
                        // shows a selection on a first visit.
                        actitvityTypeSelected.Insert(0, new SelectListItem
                        {
                            Text = "Alle",
                            Value = "All",
                            Selected = (string.IsNullOrEmpty(ViewBag.SelectedActivityType) || ViewBag.SelectedActivityType == "All") ? true : false
                        });

#line default
#line hidden
            WriteLiteral("                    <label for=\"ActivityType\">Aktivitetstype</label>\r\n                    ");
#nullable restore
#line 90 "C:\\Repositories\\guardian_web.net5\\GuardianWebCore\\Views\\DayToDayOverview\\Index.cshtml"
               // Any change reloads the page through onParamsChange with the new activity type and
               // the other current settings.
               Write(Html.DropDownList("ActivityType", actitvityTypeSelected, new {@class = "form-control", Width = "100%", onchange = "onParamsChange()" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                </div>\r\n");
#nullable restore
#line 92 "C:\\Repositories\\guardian_web.net5\\GuardianWebCore\\Views\\DayToDayOverview\\Index.cshtml"
                  
                    // Lists every ReportIntervalEnum member with its integer value as ID and
                    // GetStringValue text as Name, then drops the member whose text is "Mixed", so
                    // it cannot be picked here.
                    SelectList truncatedReportInterval = new SelectList(Enum.GetValues(typeof(ReportIntervalEnum)).Cast<ReportIntervalEnum>().Distinct()
                      .Select(s => new { ID = Convert.ToInt32(s), Name = s.GetStringValue() }).ToList().Where(x => x.Name != "Mixed"),
                          "ID", "Name");

                    // The translated list is what is rendered; its option values stay the integers
                    // that onReportIntervalChange compares against.
                    var reportIntervalList = LanguageHelper.TranslateReportIntervalEnum(truncatedReportInterval, UMS.Common.LanguageTypes.Danish);

#line default
#line hidden
#nullable disable
            WriteLiteral("                <div class=\"form-group\">\r\n                    <label for=\"ReportInterval\">Rapportinterval</label>\r\n                    ");
#nullable restore
#line 106 "C:\\Repositories\\guardian_web.net5\\GuardianWebCore\\Views\\DayToDayOverview\\Index.cshtml"
               // Changing the interval goes through onReportIntervalChange, which decides whether
               // to reload at once or show the custom date range.
               Write(Html.DropDownList("ReportInterval", reportIntervalList, new {@class = "form-control", Width = "100%", onchange = "onReportIntervalChange()" }));

#line default
#line hidden
#nullable disable
            // The custom range block starts hidden and is only shown by onReportIntervalChange
            // when the date-to-date interval is chosen.
            WriteLiteral("\r\n                </div>\r\n                <div class=\"form-group\" id=\"dvCustomInterval\" style=\"display:none; padding-left: 0;\">\r\n                    <div class=\"col-xs-12 col-sm-5\" style=\"padding-left: 0;\">\r\n                        <label for=\"userpicker\">Fra dato </label>\r\n                        ");
            // Opens a scope for the from-date picker; its child content is only whitespace, and
            // the string argument is a unique key for this tag helper occurrence.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("kendo-datepicker", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "9922ff098fe2b7a5cdd86f038ec1cb9d132a3faaf9f8cc9bdb37295fd4e0ac5f13765", async() => {
                WriteLiteral("\r\n                        ");
            }
            );
            // A fresh picker instance is created and registered on the context so the runner can
            // process it.
            __Kendo_Mvc_TagHelpers_DatePickerTagHelper = CreateTagHelper<global::Kendo.Mvc.TagHelpers.DatePickerTagHelper>();
            __tagHelperExecutionContext.Add(__Kendo_Mvc_TagHelpers_DatePickerTagHelper);
#nullable restore
#line 113 "C:\\Repositories\\guardian_web.net5\\GuardianWebCore\\Views\\DayToDayOverview\\Index.cshtml"
// Sets the picker's name to fromDate, which is also the id used by every script function below.
__Kendo_Mvc_TagHelpers_DatePickerTagHelper.Name = (string)__tagHelperAttribute_0.Value;

#line default
#line hidden
#nullable disable
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_0);
            // The culture is captured through a writing scope and buffer, so the picker receives
            // the same text that would otherwise be written to the page.
            BeginWriteTagHelperAttribute();
#nullable restore
#line 114 "C:\\Repositories\\guardian_web.net5\\GuardianWebCore\\Views\\DayToDayOverview\\Index.cshtml"
WriteLiteral(culture.ToString());

#line default
#line hidden
#nullable disable
            __tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
            __Kendo_Mvc_TagHelpers_DatePickerTagHelper.Culture = __tagHelperStringValueBuffer;
            __tagHelperExecutionContext.AddTagHelperAttribute("culture", __Kendo_Mvc_TagHelpers_DatePickerTagHelper.Culture, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
#nullable restore
#line 114 "C:\\Repositories\\guardian_web.net5\\GuardianWebCore\\Views\\DayToDayOverview\\Index.cshtml"
// Start and Depth both set to month view make the calendar open on a month and select a single
// day.
__Kendo_Mvc_TagHelpers_DatePickerTagHelper.Start = CalendarView.Month;

#line default
#line hidden
#nullable disable
            __tagHelperExecutionContext.AddTagHelperAttribute("start", __Kendo_Mvc_TagHelpers_DatePickerTagHelper.Start, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
#nullable restore
#line 115 "C:\\Repositories\\guardian_web.net5\\GuardianWebCore\\Views\\DayToDayOverview\\Index.cshtml"
__Kendo_Mvc_TagHelpers_DatePickerTagHelper.Depth = CalendarView.Month;

#line default
#line hidden
#nullable disable
            __tagHelperExecutionContext.AddTagHelperAttribute("depth", __Kendo_Mvc_TagHelpers_DatePickerTagHelper.Depth, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
#nullable restore
#line 116 "C:\\Repositories\\guardian_web.net5\\GuardianWebCore\\Views\\DayToDayOverview\\Index.cshtml"
// Uses the format shared with the to-date picker, so both inputs hold text in the same layout when
// sent in the query string.
__Kendo_Mvc_TagHelpers_DatePickerTagHelper.Format = (string)__tagHelperAttribute_1.Value;

#line default
#line hidden
#nullable disable
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_1);
#nullable restore
#line 117 "C:\\Repositories\\guardian_web.net5\\GuardianWebCore\\Views\\DayToDayOverview\\Index.cshtml"
// The selectable range runs from ten years before today up to today, computed from the server's
// clock when the page is rendered.
__Kendo_Mvc_TagHelpers_DatePickerTagHelper.Min = DateTime.Today.AddYears(-10);

#line default
#line hidden
#nullable disable
            __tagHelperExecutionContext.AddTagHelperAttribute("min", __Kendo_Mvc_TagHelpers_DatePickerTagHelper.Min, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
#nullable restore
#line 118 "C:\\Repositories\\guardian_web.net5\\GuardianWebCore\\Views\\DayToDayOverview\\Index.cshtml"
__Kendo_Mvc_TagHelpers_DatePickerTagHelper.Max = DateTime.Today;

#line default
#line hidden
#nullable disable
            __tagHelperExecutionContext.AddTagHelperAttribute("max", __Kendo_Mvc_TagHelpers_DatePickerTagHelper.Max, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            // Adds the tooltip title as a plain attribute after all picker settings are in place.
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_2);
            // Runs the picker; if it did not replace the content, the captured child content is
            // used, then the output is written and End closes the scope, in that order, before the
            // next markup.
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n                    </div>\r\n                    <div class=\"col-xs-12 col-sm-5\" style=\"padding-left: 0;\">\r\n                        <label for=\"userpicker\">Til dato </label>\r\n                        ");
            // Same steps as the from-date picker, under a different unique key and with the name
            // toDate.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("kendo-datepicker", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "9922ff098fe2b7a5cdd86f038ec1cb9d132a3faaf9f8cc9bdb37295fd4e0ac5f17954", async() => {
                WriteLiteral("\r\n                        ");
            }
            );
            // A new instance is required here; reusing the first one would carry its name and
            // settings into this picker.
            __Kendo_Mvc_TagHelpers_DatePickerTagHelper = CreateTagHelper<global::Kendo.Mvc.TagHelpers.DatePickerTagHelper>();
            __tagHelperExecutionContext.Add(__Kendo_Mvc_TagHelpers_DatePickerTagHelper);
#nullable restore
#line 122 "C:\\Repositories\\guardian_web.net5\\GuardianWebCore\\Views\\DayToDayOverview\\Index.cshtml"
__Kendo_Mvc_TagHelpers_DatePickerTagHelper.Name = (string)__tagHelperAttribute_3.Value;

#line default
#line hidden
#nullable disable
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_3);
            BeginWriteTagHelperAttribute();
#nullable restore
#line 123 "C:\\Repositories\\guardian_web.net5\\GuardianWebCore\\Views\\DayToDayOverview\\Index.cshtml"
WriteLiteral(culture.ToString());

#line default
#line hidden
#nullable disable
            __tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
            __Kendo_Mvc_TagHelpers_DatePickerTagHelper.Culture = __tagHelperStringValueBuffer;
            __tagHelperExecutionContext.AddTagHelperAttribute("culture", __Kendo_Mvc_TagHelpers_DatePickerTagHelper.Culture, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
#nullable restore
#line 123 "C:\\Repositories\\guardian_web.net5\\GuardianWebCore\\Views\\DayToDayOverview\\Index.cshtml"
__Kendo_Mvc_TagHelpers_DatePickerTagHelper.Start = CalendarView.Month;

#line default
#line hidden
#nullable disable
            __tagHelperExecutionContext.AddTagHelperAttribute("start", __Kendo_Mvc_TagHelpers_DatePickerTagHelper.Start, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
#nullable restore
#line 124 "C:\\Repositories\\guardian_web.net5\\GuardianWebCore\\Views\\DayToDayOverview\\Index.cshtml"
__Kendo_Mvc_TagHelpers_DatePickerTagHelper.Depth = CalendarView.Month;

#line default
#line hidden
#nullable disable
            __tagHelperExecutionContext.AddTagHelperAttribute("depth", __Kendo_Mvc_TagHelpers_DatePickerTagHelper.Depth, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
#nullable restore
#line 125 "C:\\Repositories\\guardian_web.net5\\GuardianWebCore\\Views\\DayToDayOverview\\Index.cshtml"
__Kendo_Mvc_TagHelpers_DatePickerTagHelper.Format = (string)__tagHelperAttribute_1.Value;

#line default
#line hidden
#nullable disable
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_1);
#nullable restore
#line 126 "C:\\Repositories\\guardian_web.net5\\GuardianWebCore\\Views\\DayToDayOverview\\Index.cshtml"
__Kendo_Mvc_TagHelpers_DatePickerTagHelper.Min = DateTime.Today.AddYears(-10);

#line default
#line hidden
#nullable disable
            __tagHelperExecutionContext.AddTagHelperAttribute("min", __Kendo_Mvc_TagHelpers_DatePickerTagHelper.Min, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
#nullable restore
#line 127 "C:\\Repositories\\guardian_web.net5\\GuardianWebCore\\Views\\DayToDayOverview\\Index.cshtml"
__Kendo_Mvc_TagHelpers_DatePickerTagHelper.Max = DateTime.Today;

#line default
#line hidden
#nullable disable
            __tagHelperExecutionContext.AddTagHelperAttribute("max", __Kendo_Mvc_TagHelpers_DatePickerTagHelper.Max, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            // Tooltip title for the to-date picker, added after its settings like the first one.
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_4);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            // Hent reloads with the chosen dates; daytodaycontainer is the empty element the
            // report script fills, prints or captures as an image.
            WriteLiteral("\r\n                    </div>\r\n                    <div class=\"col-xs-12 col-sm-2\" style=\"padding-left: 0;\">\r\n                        <label for=\"userpicker\">&nbsp; </label>\r\n                        <button class=\"btn btn-default\" value=\"Hent\" onclick=\"onParamsChange()\">Hent</button>\r\n                    </div>\r\n                </div>\r\n            </div>\r\n        </div>\r\n    </div>\r\n    <div class=\"col-sm-10\">\r\n        <div class=\"panel\">\r\n            <div class=\"panel-heading\">\r\n                Dag for dag overblik\r\n            </div>\r\n            <div class=\"panel-body\">\r\n                <div style=\"overflow-x:auto;\">\r\n                    <div id=\"daytodaycontainer\" style=\"background:white;\"></div>\r\n                    <div style=\"margin-top: 10px\">\r\n                        <button class=\"btn btn-default btn-sm\" onClick=\"printDayToDay()\">\r\n                            <i class=\"bi bi-printer-fill\"></i> Udskriv dag til dag rapport\r\n                        </button>\r\n                        <button class=\"btn btn-default btn-sm\" onClick=\"downloadDayToDay()\">\r\n                            <i class=\"bi bi-printer-fill\"></i> Download billed af dag til dag rapport\r\n                        </button>\r\n                    </div>\r\n                </div>\r\n            </div>\r\n        </div>\r\n    </div>\r\n</div>\r\n\r\n<script>\r\n    //set the Kendo UI culture\r\n    kendo.culture(\"");
#nullable restore
#line 177 "C:\\Repositories\\guardian_web.net5\\GuardianWebCore\\Views\\DayToDayOverview\\Index.cshtml"
               // Sets the client-side Kendo culture to the same culture name the server used for
               // the pickers.
               Write(culture);

#line default
#line hidden
#nullable disable
            // Reads the user name from the data item of the selected widget entry and reloads
            // Index with it plus the current activity type, interval and dates; it logs an error
            // when the event carries no item.
            WriteLiteral("\");\r\n\r\n    function onOtherUserSelect(e) {\r\n        if (e.item) {\r\n            var dataItem = this.dataItem(e.item);\r\n            var otherUserName = dataItem.UserName;\r\n            var activityType = document.getElementById(\"ActivityType\").value;\r\n            var reportInterval = document.getElementById(\"ReportInterval\").value;\r\n            var fromDate = document.getElementById(\"fromDate\").value;\r\n            var toDate = document.getElementById(\"toDate\").value;\r\n            var url = \"");
#nullable restore
#line 185 "C:\\Repositories\\guardian_web.net5\\GuardianWebCore\\Views\\DayToDayOverview\\Index.cshtml"
               // Url.Action yields a path without a query string, so the script adds its own
               // leading question mark after it.
               Write(Url.Action("Index", "DayToDayOverview"));

#line default
#line hidden
#nullable disable
            WriteLiteral("\" + \"?otherUserName=\" + otherUserName + \"&activityType=\" + activityType + \"&reportInterval=\" + reportInterval\r\n                + \"&fromDate=\" + fromDate + \"&toDate=\" + toDate;\r\n            window.location = url;\r\n\r\n        } else {\r\n            console.log(\"Error\");\r\n        }\r\n    }\r\n\r\n    function onOtherUserChange() {\r\n        var otherUser = document.getElementById(\"userpicker\").value;\r\n        var activityType = document.getElementById(\"ActivityType\").value;\r\n        var reportInterval = document.getElementById(\"ReportInterval\").value;\r\n        var fromDate = document.getElementById(\"fromDate\").value;\r\n        var toDate = document.getElementById(\"toDate\").value;\r\n        var url = \"");
#nullable restore
#line 205 "C:\\Repositories\\guardian_web.net5\\GuardianWebCore\\Views\\DayToDayOverview\\Index.cshtml"
               Write(Url.Action("Index", "DayToDayOverview"));

#line default
#line hidden
#nullable disable
            // Unlike onParamsChange, this always sends otherUserName, even when the caseworker
            // chosen is the signed-in user.
            WriteLiteral("\" + \"?otherUserName=\" + otherUser + \"&activityType=\" + activityType + \"&reportInterval=\" + reportInterval\r\n            + \"&fromDate=\" + fromDate + \"&toDate=\" + toDate;\r\n        window.location = url;\r\n    }\r\n\r\n    function setupDayToDay() {\r\n        var element = document.getElementById(\"daytodaycontainer\");\r\n        var activityType = document.getElementById(\"ActivityType\").value;\r\n        var reportInterval = document.getElementById(\"ReportInterval\").value;\r\n        var fromDate = document.getElementById(\"fromDate\").value;\r\n        var toDate = document.getElementById(\"toDate\").value;\r\n        var baseUrl = \"");
#nullable restore
#line 218 "C:\\Repositories\\guardian_web.net5\\GuardianWebCore\\Views\\DayToDayOverview\\Index.cshtml"
                  // The current caseworker's user name is put into this URL by the server, so
                  // Url.Action already starts the query string and the script appends its
                  // parameters with ampersands.
                  Write(Url.Action("GetOverview", "DayToDayOverview", new { otherUserName = (ViewBag.User.Username) }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\" + \"&activityType=\" + activityType + \"&reportInterval=\" + reportInterval\r\n            + \"&fromDate=\" + fromDate + \"&toDate=\" + toDate;\r\n        var StudentUrl = \'");
#nullable restore
#line 220 "C:\\Repositories\\guardian_web.net5\\GuardianWebCore\\Views\\DayToDayOverview\\Index.cshtml"
                     // The SLI_ID placeholder is left in the URL as literal text and passed on to
                     // dayToDayReport.
                     Write(Url.Action("Index", "Student"));

#line default
#line hidden
#nullable disable
            // Each report function is checked on window first, so the page does not fail when the
            // Head script has not loaded; download passes the from-date text as its month string.
            WriteLiteral("?SLI_ID={SLI_ID}\' + \"&activityType=\" + activityType + \"&reportInterval=\" + reportInterval\r\n            + \"&fromDate=\" + fromDate + \"&toDate=\" + toDate;\r\n        if (window.dayToDayReport) {\r\n            window.dayToDayReport(element, baseUrl, StudentUrl);\r\n        }\r\n    }\r\n\r\n    function printDayToDay() {\r\n        var daytodaycontainer = document.getElementById(\"daytodaycontainer\");\r\n        if (window.printReport) {\r\n            printReport(daytodaycontainer)\r\n        }\r\n    }\r\n\r\n    function downloadDayToDay() {\r\n        var daytodaycontainer = document.getElementById(\"daytodaycontainer\");\r\n        var monthString = document.getElementById(\"fromDate\").value;\r\n        if (window.downloadReport) {\r\n            downloadReport(daytodaycontainer, monthString);\r\n        }\r\n    }\r\n\r\n    function onReportIntervalChange() {\r\n        var reportInterval = document.getElementById(\"ReportInterval\").value;\r\n        if (reportInterval == \"");
#nullable restore
#line 240 "C:\\Repositories\\guardian_web.net5\\GuardianWebCore\\Views\\DayToDayOverview\\Index.cshtml"
                           // Both sides are compared as strings, because select values are text
                           // and the server writes the enum's integer value.
                           Write(Convert.ToInt32(ReportIntervalEnum.DateToDate));

#line default
#line hidden
#nullable disable
            WriteLiteral("\" || reportInterval == \"");
#nullable restore
#line 240 "C:\\Repositories\\guardian_web.net5\\GuardianWebCore\\Views\\DayToDayOverview\\Index.cshtml"
                                                                                    Write(Convert.ToInt32(ReportIntervalEnum.FromStartOfTheYearUnitlCurrentMonth));

#line default
#line hidden
#nullable disable
            // Only date-to-date reveals the custom range; for the year-to-current-month value, the
            // function returns without reloading, and every other interval reloads at once.
            WriteLiteral("\") {\r\n            if (reportInterval == \"");
#nullable restore
#line 241 "C:\\Repositories\\guardian_web.net5\\GuardianWebCore\\Views\\DayToDayOverview\\Index.cshtml"
                                Write(Convert.ToInt32(ReportIntervalEnum.DateToDate));

#line default
#line hidden
#nullable disable
            WriteLiteral("\")\r\n                $(\'#dvCustomInterval\').show();\r\n        }\r\n        else\r\n            onParamsChange();\r\n    }\r\n\r\n    function onParamsChange() {\r\n        var otherUserName = document.getElementById(\"userpicker\").value;\r\n        var activityType = document.getElementById(\"ActivityType\").value;\r\n        var reportInterval = document.getElementById(\"ReportInterval\").value;\r\n        var fromDate = document.getElementById(\"fromDate\").value;\r\n        var toDate = document.getElementById(\"toDate\").value;\r\n        var url = \"");
#nullable restore
#line 251 "C:\\Repositories\\guardian_web.net5\\GuardianWebCore\\Views\\DayToDayOverview\\Index.cshtml"
               // The base URL carries no caseworker; otherUserName is only appended further down
               // when one is needed.
               Write(Url.Action("Index", "DayToDayOverview"));

#line default
#line hidden
#nullable disable
            WriteLiteral("\" + \"?activityType=\" + activityType + \"&reportInterval=\" + reportInterval\r\n            + \"&fromDate=\" + fromDate + \"&toDate=\" + toDate;\r\n\r\n");
#nullable restore
#line 254 "C:\\Repositories\\guardian_web.net5\\GuardianWebCore\\Views\\DayToDayOverview\\Index.cshtml"
                // ViewBag.OriginalUser may be null; the parameter then stays empty, so any
                // non-empty picker value counts as a different caseworker.
                var originalUser = ViewBag.OriginalUser;
                var otherUserNameParameter = "";
                if(originalUser != null) {
                    otherUserNameParameter = originalUser.Username;
                }

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n        var originalUser = \'");
#nullable restore
#line 259 "C:\\Repositories\\guardian_web.net5\\GuardianWebCore\\Views\\DayToDayOverview\\Index.cshtml"
                       Write(otherUserNameParameter);

#line default
#line hidden
#nullable disable
            // The caseworker is only added when the picker has a value that differs from the
            // original user, e.g. original ab with picker ab gives no parameter, while picker cd
            // appends otherUserName=cd.
            WriteLiteral("\';\r\n        var otherUserNameElement = document.getElementById(\"userpicker\");\r\n\r\n        if (otherUserNameElement) {\r\n            var otherUserName = document.getElementById(\"userpicker\").value;\r\n            if (otherUserName !== \'\') {\r\n                if (originalUser !== otherUserName) {\r\n                    url += \"&otherUserName=\" + otherUserName;\r\n                }\r\n            }\r\n        }\r\n\r\n        window.location = url;\r\n    }\r\n\r\n    $(document).ready(function () {\r\n        document.getElementById(\"fromDate\").value = \"");
#nullable restore
#line 271 "C:\\Repositories\\guardian_web.net5\\GuardianWebCore\\Views\\DayToDayOverview\\Index.cshtml"
                                              // The interval dates chosen by the server are put
                                              // into the pickers before setupDayToDay runs,
                                              // because it reads these inputs to build the
                                              // overview URL.
                                              Write(ViewBag.IntervalFromDate);

#line default
#line hidden
#nullable disable
            WriteLiteral("\";\r\n        document.getElementById(\"toDate\").value = \"");
#nullable restore
#line 272 "C:\\Repositories\\guardian_web.net5\\GuardianWebCore\\Views\\DayToDayOverview\\Index.cshtml"
                                            Write(ViewBag.IntervalToDate);

#line default
#line hidden
#nullable disable
            // setupDayToDay is delayed by half a second after the document is ready, then reads
            // the inputs and starts the report.
            WriteLiteral("\";\r\n        setTimeout(setupDayToDay, 500);\r\n    });\r\n</script>");
        }
        #pragma warning restore 1998
        #nullable restore
        /// <summary>
        /// Set by the framework when the page is activated, before ExecuteAsync runs.
        /// </summary>
        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IModelExpressionProvider ModelExpressionProvider { get; private set; }
        #nullable restore
        /// <summary>
        /// Used in ExecuteAsync for content paths and action URLs; it is available because it is
        /// injected before rendering starts.
        /// </summary>
        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IUrlHelper Url { get; private set; }
        #nullable restore
        /// <summary>
        /// Injected with the other helpers; ExecuteAsync does not call it.
        /// </summary>
        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IViewComponentHelper Component { get; private set; }
        #nullable restore
        /// <summary>
        /// Injected with the other helpers; ExecuteAsync does not call it.
        /// </summary>
        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IJsonHelper Json { get; private set; }
        #nullable restore
        /// <summary>
        /// Builds the three select elements; the anonymous attribute objects become their class,
        /// Width and onchange attributes.
        /// </summary>
        [Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IHtmlHelper<dynamic> Html { get; private set; }
    }
}
#pragma warning restore 1591
