#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Collections.Generic;
    using Kendo.Mvc.TagHelpers;
    using Microsoft.AspNetCore.Mvc.Localization;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using System.Linq;
    using System.Threading.Tasks;
    using GuardianWebCore;
    using GuardianWebCore.Models;
    using GuardianWebCore.ViewModels;
    using GuardianWebCore.Providers;
    using Kendo.Mvc.UI;
    using UMS.Data.Models.Absence;
    using X.PagedList;
    using Microsoft.AspNetCore.Razor.TagHelpers;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Http;

    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Student/Index.cshtml")]
    internal sealed partial class Views_Student_Index : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<GuardianWebCore.ViewModels.StudentViewModel>
    {
        #pragma warning disable 1998
        /// <summary>
        /// Writes the whole page into the view output in document order, so moving a block here
        /// moves it on screen. It awaits only where a partial view or a tag helper produces
        /// content, and each await finishes before the next literal is written.
        /// </summary>
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            // scope is the single object shared by every tag helper content callback and by the
            // Scripts section. Page is assigned straight away so it refers to this view before any
            // of those callbacks can run.
            ContentScope scope = new ContentScope();
            scope.Page = this;
            WriteLiteral("\r\n");
            // Culture takes the name of the request thread's current culture, for example "da-DK".
            // All four date pickers below copy this string into their culture attribute, so this
            // assignment has to come before the first picker is begun.
            scope.Culture = System.Threading.Thread.CurrentThread.CurrentCulture.ToString();
            WriteLiteral("\r\n");
            // ViewBag.useDebug is dynamic and is tested as a boolean. When true, the page loads
            // its script bundle from a local development server and writes no stylesheet link.
            // Otherwise it loads the packaged script and the site stylesheet.
            if (ViewBag.useDebug)
            {
                WriteLiteral("    <script");
                BeginWriteAttribute("src", " src=\"", 400, "\"", 464, 1);
                WriteAttributeValue("", 406, Url.Content("https://localhost:3000/static/js/bundle.js"), 406, 58, false);
                EndWriteAttribute();
                WriteLiteral("></script>\r\n");
            }
            else
            {
                // Both the packaged script and the stylesheet go through Url.Content, so the "~"
                // prefix resolves against the application's base path rather than the site root.
                WriteLiteral("    <script");
                BeginWriteAttribute("src", " src=\"", 500, "\"", 546, 1);
                WriteAttributeValue("", 506, Url.Content("~/scripts/guardian-da.js"), 506, 40, false);
                EndWriteAttribute();
                WriteLiteral("></script>\r\n    <link");
                BeginWriteAttribute("href", " href=\"", 568, "\"", 609, 1);
                WriteAttributeValue("", 575, Url.Content("~/css/guardian.css"), 575, 34, false);
                EndWriteAttribute();
                WriteLiteral(" rel=\"stylesheet\" />\r\n");
            }
            WriteLiteral("\r\n");
            // Sets the title for the layout from STUDIENR. A student with STUDIENR "1001" gets the
            // title "Viser profil 1001".
            ViewBag.Title = "Viser profil " + Model.Student.STUDIENR;
            WriteLiteral(@"
<div class=""student-info"">
    <div class=""row"">
        <div class=""col-sm-12 col-md-4"">
            <div class=""panel panel-default"">
                <div class=""panel-heading clearfix"">
                    <div class=""profile-image large""");
            // The style attribute stacks two background images: the student photo first and
            // no_pict.png second. CSS paints the first layer on top, so when the photo file is
            // missing the placeholder underneath shows through. The photo path is joined from
            // Settings.InifilePathAddon and STUDIENR; with addon "a/" and number 1001 it becomes
            // ~/assets/profile/a/1001.jpg.
            BeginWriteAttribute("style", " style=\"", 956, "\"", 1139, 7);
            WriteAttributeValue("", 964, "background-image:", 964, 17, true);
            WriteAttributeValue(" ", 981, "url(\'", 982, 6, true);
            WriteAttributeValue("", 987, Url.Content("~/assets/profile/" + GuardianWebCore.Settings.InifilePathAddon + Model.Student.STUDIENR + ".jpg"), 987, 96, false);
            WriteAttributeValue("", 1083, "\'),", 1083, 3, true);
            WriteAttributeValue(" ", 1086, "url(\'", 1087, 6, true);
            WriteAttributeValue("", 1092, Url.Content("~/assets/profile/no_pict.png"), 1092, 44, false);
            WriteAttributeValue("", 1136, "\');", 1136, 3, true);
            EndWriteAttribute();
            WriteLiteral("></div>\r\n                    <div class=\"name\">");
            // Write HTML-encodes string values, so the name and the other student fields below
            // appear as text even when they contain markup characters.
            Write(Model.Student.FullName);
            WriteLiteral(@"</div>
                </div>
                <div class=""panel-body"">
                    <h6>Kontaktinformation:</h6>
                    <ul class=""info"">
                        <li>
                            <span class=""attribute"">Adresse:</span>
                            <span class=""value"">
                                ");
            // The street address goes on the first line; postcode and city share the second line,
            // separated by one space.
            Write(Model.Student.Adresse);
            WriteLiteral("<br>\r\n                                ");
            Write(Model.Student.PostNummer);
            WriteLiteral(" ");
            Write(Model.Student.City);
            WriteLiteral("\r\n                            </span>\r\n                        </li>\r\n");
            // UseCPR chooses between a formatted CPR row and a birthday row, so exactly one of the
            // two is ever written.
            if (GuardianWebCore.Settings.WebSettings[0].UseCPR)
            {
                WriteLiteral("                            <li>\r\n                                <span class=\"attribute\">CPR:</span>\r\n                                <span class=\"value\">\r\n");
                // Only a CPR of at least ten characters is formatted: the first six, a dash, then
                // the next four. So "1234567890" shows as "123456-7890", anything after the tenth
                // character is dropped, and a shorter value leaves the row with an empty value
                // span.
                if (Model.Student.CPR.Length >= 10)
                {
                    Write(Model.Student.CPR.Substring(0, 6) + "-" + Model.Student.CPR.Substring(6, 4));
                }
                WriteLiteral("                                </span>\r\n                            </li>\r\n");
            }
            else
            {
                WriteLiteral("                            <li>\r\n                                <span class=\"attribute\">Fødselsdag:</span>\r\n                                <span class=\"value\">\r\n                                    ");
                // BirthDay is written through Write with no format of its own, so its text is
                // whatever its ToString gives under the current culture.
                Write(Model.Student.BirthDay);
                WriteLiteral("\r\n                                </span>\r\n                            </li>\r\n");
            }
            // A phone row is skipped only when the value is exactly the empty string. Any other
            // text, including spaces, produces a row; the mobile number below follows the same
            // rule.
            if (Model.Student.PhoneNumber != "")
            {
                WriteLiteral("                            <li>\r\n                                <span class=\"attribute\">Telefon:</span>\r\n                                <span class=\"value\">\r\n                                    ");
                Write(Model.Student.PhoneNumber);
                WriteLiteral("\r\n                                </span>\r\n                            </li>\r\n");
            }
            if (Model.Student.MobilePhone != "")
            {
                WriteLiteral("                            <li>\r\n                                <span class=\"attribute\">Mobil:</span>\r\n                                <span class=\"value\">\r\n                                    ");
                Write(Model.Student.MobilePhone);
                WriteLiteral("\r\n                                </span>\r\n                            </li>\r\n");
            }
            WriteLiteral("                    </ul>\r\n                    <hr />\r\n");
            // Course details exist only in the language-centre setup. Without
            // LanguageCenterFeatures, nothing is written between the rule line and the end of the
            // panel body.
            if (GuardianWebCore.Settings.WebSettings[0].LanguageCenterFeatures)
            {
                WriteLiteral(@"                        <h6>Kursistinformation:</h6>
                        <ul class=""info"">
                            <li>
                                <span class=""attribute"">
                                    Kursistnummer:
                                </span>
                                <span class=""value"">
                                    ");
                // The student number shown here is IDFromAdminSystem, not STUDIENR, which the
                // title and the photo path use.
                Write(Model.Student.IDFromAdminSystem);
                WriteLiteral(@"
                                </span>
                            </li>
                            <li>
                                <span class=""attribute"">Kategori:</span>
                                <span class=""value"">
                                    ");
                Write(Model.Student.CategoryCode);
                WriteLiteral("\r\n                                </span>\r\n                            </li>\r\n\r\n");
                // With ExtendedMunicipalityAccess on, the module row and both DU date rows are
                // left out of this list. The separate extended panel further down is written in
                // that same case instead.
                if (!GuardianWebCore.Settings.WebSettings[0].ExtendedMunicipalityAccess)
                {
                    // Each of these three rows is written only when its string is non-empty, so a
                    // student without a current module shows neither the label nor a blank value.
                    if (Model.CurrentModule != "")
                    {
                        WriteLiteral("                                    <li>\r\n                                        <span class=\"attribute\">Nuværende modul:</span>\r\n                                        <span class=\"value\">\r\n                                            ");
                        Write(Model.CurrentModule);
                        WriteLiteral("\r\n                                        </span>\r\n                                    </li>\r\n");
                    }
                    if (Model.DuRetDate != "")
                    {
                        WriteLiteral("                                    <li>\r\n                                        <span class=\"attribute\">DU-ret slutdato:</span>\r\n                                        <span class=\"value\">\r\n                                            ");
                        Write(Model.DuRetDate);
                        WriteLiteral("\r\n                                        </span>\r\n                                    </li>\r\n");
                    }
                    if (Model.DuStartDate != "")
                    {
                        WriteLiteral("                                    <li>\r\n                                        <span class=\"attribute\">DU startdato:</span>\r\n                                        <span class=\"value\">\r\n                                            ");
                        Write(Model.DuStartDate);
                        WriteLiteral("\r\n                                        </span>\r\n                                    </li>\r\n");
                    }
                }
                WriteLiteral(@"
                            <li>
                                <span class=""attribute"">Nuværende sagsbehandler:</span>
                                <span class=""value"">
                                    ");
                // An empty CurrentCaseworker is replaced by the fixed text "Ingen sagsbehandler",
                // so this row is always present in the course list.
                Write(Model.CurrentCaseworker != "" ? Model.CurrentCaseworker : "Ingen sagsbehandler");
                WriteLiteral("\r\n                                </span>\r\n                            </li>\r\n                        </ul>\r\n");
            }
            WriteLiteral("                </div>\r\n            </div>\r\n\r\n");
            // Both settings must be on. Because LanguageCenterFeatures is also required, this
            // panel appears exactly when the module and DU rows above were suppressed.
            if (GuardianWebCore.Settings.WebSettings[0].ExtendedMunicipalityAccess && GuardianWebCore.Settings.WebSettings[0].LanguageCenterFeatures)
            {
                WriteLiteral("                <div class=\"panel panel-primary\" id=\"extendedMA\">\r\n                    " +
"<div class=\"panel-heading hidden-print\">\r\n                        Udvidet kom" +
"munalt data\r\n\r\n                        <div style=\"float: right;\">\r\n            " +
"                <button onClick=\"extendedMADownloadPdfFile()\" class=\"btn btn-def" +
"ault btn-sm hidden-print\" style=\"color:black;\">\r\n                              " +
"  <i class=\"bi bi-filetype-pdf\"></i> PDF\r\n                            </button>\r" +
"\n\r\n                            <button onClick=\"openWindowForExtendedMAPrint()\"" +
" class=\"btn btn-default btn-sm\"><i class=\"bi bi-printer-fill\"></i> Print</butt" +
"on>\r\n                        </div>\r\n                        <div class=\"cle" +
"arfix\"></div>\r\n                    </div>\r\n                    <div class=\"pan" +
"el-body\">\r\n                        ");
                // The partial receives only Model.ExtendedMunicipalityAccess, and its HTML result
                // goes straight into the panel body. The PDF and Print buttons in the heading call
                // page functions by name.
                Write(await Html.PartialAsync("_ExtendedMA", Model.ExtendedMunicipalityAccess));
                WriteLiteral("\r\n                    </div>\r\n                </div>\r\n");
            }
            WriteLiteral("\r\n            <div class=\"panel panel-default\">\r\n                <div class=\"pane" +
"l-heading\">\r\n                    Indstillinger\r\n                </div>\r\n         " +
"       <div class=\"panel-body\">\r\n                    <div class=\"form-group\"" +
">\r\n");
            // The activity type options are built even when the dropdown below is not rendered.
            // Each entry of ViewBag.ActivityTypeList must expose an ActivityType string, which
            // serves as both text and value. An entry is marked selected when it equals
            // ViewBag.SelectedActivityType.
            var activityTypes = new List<SelectListItem>();
            foreach (var activityType in ViewBag.ActivityTypeList)
            {
                activityTypes.Add(new SelectListItem { Text = activityType.ActivityType, Value = activityType.ActivityType, Selected = (ViewBag.SelectedActivityType == activityType.ActivityType) ? true : false });
            }
            // "Alle", with value "All", is inserted at index 0 so it is always the first option.
            // It is selected when no type was chosen or "All" was: a null selection selects it,
            // while "DU" selects the DU entry and leaves this one unselected.
            activityTypes.Insert(0, new SelectListItem { Text = "Alle", Value = "All", Selected = (string.IsNullOrEmpty(ViewBag.SelectedActivityType) || ViewBag.SelectedActivityType == "All") ? true : false });
            WriteLiteral("\r\n");
            if (GuardianWebCore.Settings.WebSettings[0].LanguageCenterFeatures)
            {
                // The dropdown exists only in the language-centre setup; its tooltip lists the
                // activity kinds a user can pick from.
                WriteLiteral(@"                            <div class=""col-xs-12 col-sm-12 nopadding"" style=""padding-top:10px;"">
                                <label for=""ActivityType"">Aktivitetstype <i class=""bi bi-info-circle-fill"" data-bs-toggle=""tooltip"" data-container=""body"" data-placement=""top"" data-bs-title=""Vælg om du vil se aktiviteten for DU, FVU, OBU, Kursushold (fx studiecenterhold) eller Alle.""></i></label>
                                ");
                // The control's name and id are both "ActivityType". Every change calls
                // onParamsChange on the client, the same handler the Hent button below calls.
                Write(Html.DropDownList(
                                "ActivityType",
                                activityTypes,
                                new { @class = "form-control", style = "width:100%", onchange = "onParamsChange()" }
                                ));
                WriteLiteral("\r\n                            </div>\r\n");
            }
            WriteLiteral("\r\n");
            var interval = UMS.Data.Models.Absence.ReportIntervalEnum.Interval90.GetStringValue();

            // Pairs every ReportIntervalEnum member's integer value with its string value from
            // Enumeration.GetStringValue. The query is deferred, so each consumer enumerates the
            // enum again.
            var reportIntervals = Enum.GetValues(typeof(UMS.Data.Models.Absence.ReportIntervalEnum)).Cast<UMS.Data.Models.Absence.ReportIntervalEnum>().Distinct()
                .Select(s => new
                {
                    ID = (int)s,
                    Name = UMS.Data.Models.Absence.Enumeration.GetStringValue(s)
                });

            var ddlValues = new SelectList(reportIntervals, "ID", "Name");

            // The dropdown offers this list without any entry named "Mixed" and without the entry
            // whose ID is 4. The integer becomes the option value and the name becomes the text,
            // and the list passes through LanguageHelper.TranslateReportIntervalEnum before
            // rendering.
            SelectList selectListValues = LanguageHelper.TranslateReportIntervalEnum(new SelectList(reportIntervals.Where(x => x.Name != "Mixed" && x.ID != 4).ToList(), "ID", "Name"), UMS.Common.LanguageTypes.Danish);

            WriteLiteral("                        <div class=\"col-xs-12 col-sm-12 nopadding\">\r\n       " +
"                     <label for=\"ReportInterval\">Rapportinterval</label>\r\n     " +
"                       ");
            // The select is named and identified "ReportInterval", and every change calls
            // onReportIntervalChange on the client.
            Write(Html.DropDownList("ReportInterval",
                            selectListValues,
                            new { @class = "form-control", style = "width:100%", onchange = "onReportIntervalChange()" }));
            // The custom range block starts hidden with display:none. The from and to pickers
            // inside it are written whatever interval is chosen, so they always exist in the page.
            WriteLiteral("\r\n                        </div>\r\n                        <div class=\"col-xs-1" +
"2 col-sm-12\" id=\"dvCustomInterval\" style=\"display:none; padding-left: 0;\">\r\n  " +
"                          <div class=\"col-xs-12 col-sm-5\">\r\n                   " +
"             <label for=\"userpicker\">Fra dato </label>\r\n                       " +
"         ");
            // Every tag helper element here follows the same sequence. Begin opens an execution
            // context with a callback for the inner content (here scope.FromDateContentAsync), and
            // CreateTagHelper makes the helper. Each property is set and also recorded as an
            // attribute, RunAsync lets the helper build its output, the output is written, and End
            // closes the context. Begin and End must stay paired, or later tags run in the wrong
            // context.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("kendo-datepicker", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "f359835f8b51c7f638e969b19df3c89bab0b01ae6904489a7bd31b6bb76b290447910", scope.FromDateContentAsync);
            __Kendo_Mvc_TagHelpers_DatePickerTagHelper = CreateTagHelper<global::Kendo.Mvc.TagHelpers.DatePickerTagHelper>();
            __tagHelperExecutionContext.Add(__Kendo_Mvc_TagHelpers_DatePickerTagHelper);
            // Name comes from a fixed attribute value and becomes the widget's id. The to picker
            // uses a different fixed name, so the two can be told apart on the client.
            __Kendo_Mvc_TagHelpers_DatePickerTagHelper.Name = (string)__tagHelperAttribute_0.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_0);
            // The culture attribute is captured through a write buffer. The literal goes into the
            // buffer, and EndWriteTagHelperAttribute returns the buffered text, which is then
            // handed to the helper.
            BeginWriteTagHelperAttribute();
            WriteLiteral(scope.Culture);
            __tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
            __Kendo_Mvc_TagHelpers_DatePickerTagHelper.Culture = __tagHelperStringValueBuffer;
            __tagHelperExecutionContext.AddTagHelperAttribute("culture", __Kendo_Mvc_TagHelpers_DatePickerTagHelper.Culture, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            // Start and Depth are both Month, so the calendar opens on a month view and picking
            // stops at a single day rather than a month or a year.
            __Kendo_Mvc_TagHelpers_DatePickerTagHelper.Start = CalendarView.Month;
            __tagHelperExecutionContext.AddTagHelperAttribute("start", __Kendo_Mvc_TagHelpers_DatePickerTagHelper.Start, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            __Kendo_Mvc_TagHelpers_DatePickerTagHelper.Depth = CalendarView.Month;
            __tagHelperExecutionContext.AddTagHelperAttribute("depth", __Kendo_Mvc_TagHelpers_DatePickerTagHelper.Depth, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            // Both range pickers read the same Format attribute, so the from and to dates are
            // displayed alike.
            __Kendo_Mvc_TagHelpers_DatePickerTagHelper.Format = (string)__tagHelperAttribute_1.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_1);
            // Selectable dates run from the same day ten years back up to today. Both limits come
            // from the server clock at render time, and since DateTime.Today has no time part,
            // today itself stays selectable.
            __Kendo_Mvc_TagHelpers_DatePickerTagHelper.Min = DateTime.Today.AddYears(-10);
            __tagHelperExecutionContext.AddTagHelperAttribute("min", __Kendo_Mvc_TagHelpers_DatePickerTagHelper.Min, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            __Kendo_Mvc_TagHelpers_DatePickerTagHelper.Max = DateTime.Today;
            __tagHelperExecutionContext.AddTagHelperAttribute("max", __Kendo_Mvc_TagHelpers_DatePickerTagHelper.Max, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            // This plain HTML attribute is passed through to the rendered element without being
            // given to the helper.
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_2);
            // ViewBag.IntervalFromDate must hold a DateTime, because the unboxing cast throws on
            // null or any other type. It is written as dd-MM-yyyy, so day and month always get two
            // digits with dashes between.
            __Kendo_Mvc_TagHelpers_DatePickerTagHelper.Value = (DateTime)ViewBag.IntervalFromDate;
            __tagHelperExecutionContext.AddTagHelperAttribute("value", __Kendo_Mvc_TagHelpers_DatePickerTagHelper.Value, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            // If the helper leaves the content untouched, SetOutputContentAsync renders it from
            // the scope callback before the finished element is written.
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            // End pops this tag's context and restores the enclosing one, so the next Begin starts
            // clean.
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral(@"
                            </div>
                            <div class=""col-xs-12 col-sm-5"">
                                <label for=""userpicker"">Til dato </label>
                                ");
            // The to picker repeats the from picker's settings: same format, culture and range. It
            // has its own name, its own content callback scope.ToDateContentAsync, and
            // ViewBag.IntervalToDate as its value.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("kendo-datepicker", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "f359835f8b51c7f638e969b19df3c89bab0b01ae6904489a7bd31b6bb76b290452888", scope.ToDateContentAsync);
            __Kendo_Mvc_TagHelpers_DatePickerTagHelper = CreateTagHelper<global::Kendo.Mvc.TagHelpers.DatePickerTagHelper>();
            __tagHelperExecutionContext.Add(__Kendo_Mvc_TagHelpers_DatePickerTagHelper);
            __Kendo_Mvc_TagHelpers_DatePickerTagHelper.Name = (string)__tagHelperAttribute_3.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_3);
            BeginWriteTagHelperAttribute();
            WriteLiteral(scope.Culture);
            __tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
            __Kendo_Mvc_TagHelpers_DatePickerTagHelper.Culture = __tagHelperStringValueBuffer;
            __tagHelperExecutionContext.AddTagHelperAttribute("culture", __Kendo_Mvc_TagHelpers_DatePickerTagHelper.Culture, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            __Kendo_Mvc_TagHelpers_DatePickerTagHelper.Start = CalendarView.Month;
            __tagHelperExecutionContext.AddTagHelperAttribute("start", __Kendo_Mvc_TagHelpers_DatePickerTagHelper.Start, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            __Kendo_Mvc_TagHelpers_DatePickerTagHelper.Depth = CalendarView.Month;
            __tagHelperExecutionContext.AddTagHelperAttribute("depth", __Kendo_Mvc_TagHelpers_DatePickerTagHelper.Depth, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            __Kendo_Mvc_TagHelpers_DatePickerTagHelper.Format = (string)__tagHelperAttribute_1.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_1);
            __Kendo_Mvc_TagHelpers_DatePickerTagHelper.Min = DateTime.Today.AddYears(-10);
            __tagHelperExecutionContext.AddTagHelperAttribute("min", __Kendo_Mvc_TagHelpers_DatePickerTagHelper.Min, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            __Kendo_Mvc_TagHelpers_DatePickerTagHelper.Max = DateTime.Today;
            __tagHelperExecutionContext.AddTagHelperAttribute("max", __Kendo_Mvc_TagHelpers_DatePickerTagHelper.Max, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_4);
            // ViewBag.IntervalToDate has the same precondition as the from date: it must hold a
            // DateTime, or the cast throws.
            __Kendo_Mvc_TagHelpers_DatePickerTagHelper.Value = (DateTime)ViewBag.IntervalToDate;
            __tagHelperExecutionContext.AddTagHelperAttribute("value", __Kendo_Mvc_TagHelpers_DatePickerTagHelper.Value, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral(@"
                            </div>
                            <div class=""col-xs-12 col-sm-2"" style=""margin-top: 26px;"">
                                <button class=""btn btn-default"" value=""Hent"" onclick=""onParamsChange()"">Hent</button>
                            </div>
                        </div>
                    </div>
                </div>
            </div>

            <div class=""panel panel-primary"">
                <div class=""panel-heading hidden-print"">
");
            // The heading reads "Modultest og prøver" in the language-centre setup and
            // "Karakterer" otherwise, but one and the same partial fills the panel body in both
            // cases.
            if (GuardianWebCore.Settings.WebSettings[0].LanguageCenterFeatures)
            {
                WriteLiteral("                        ");
                WriteLiteral("Modultest og prøver\r\n");
            }
            else
            {
                WriteLiteral("                        ");
                WriteLiteral("Karakterer\r\n");
            }
            WriteLiteral(@"
                    <div style=""float: right;"">
                        <button onClick=""moduleTestsDownloadPdfFile()"" class=""btn btn-default btn-sm hidden-print"" style=""color:black;"">
                            <i class=""bi bi-filetype-pdf""></i> PDF
                        </button>

                        <button onClick=""openWindowForModuleTestPrint()"" class=""btn btn-default btn-sm""><i class=""bi bi-printer-fill""></i> Print</button>
                    </div>
                    <div class=""clearfix""></div>
                </div>
                <div class=""panel-body"">
                    ");
            // A new ModuleTestOrGradesViewModel carries only the grades and the student to the
            // partial. Its HTML result is written straight into the panel body.
            Write(await Html.PartialAsync("_ModuleTestsOrGradesTable", new ModuleTestOrGradesViewModel
            {
                Grades = Model.Grades,
                Student = Model.Student
            }));
            WriteLiteral("\r\n                </div>\r\n            </div>\r\n\r\n");
            // Everything from here to the end of the block is language-centre only. The access
            // history inside it is shown only to admins.
            if (GuardianWebCore.Settings.WebSettings[0].LanguageCenterFeatures)
            {
                Write(await Html.PartialAsync("_ModuleTestsTable", Model.ModuleTests));

                bool showStudentTabAdmin = false;
                // The admin check uses ViewBag.OriginalUser when it is set and ViewBag.User
                // otherwise, so when both are present OriginalUser decides. Either value must be a
                // User or null, because the dynamic value is assigned to that type.
                GuardianWebCore.Models.User currentUser = ViewBag.OriginalUser == null ? ViewBag.User : ViewBag.OriginalUser;
                // With no user at all, the flag stays false and no access history panel is
                // written.
                if (currentUser != null)
                {
                    showStudentTabAdmin = currentUser.IsAdmin;
                }

                if (showStudentTabAdmin)
                {
                    // The history heading names the student and is followed by a table. The table
                    // gets a header row and one row per connection, or a single row saying no
                    // history was found.
                    WriteLiteral("                    <div class=\"panel panel-primary\">\r\n                   " +
"     <div class=\"panel-heading\">\r\n                            Adgangshistorik\r" +
"\n                        </div>\r\n                        <div class=\"panel-bo" +
"dy\">\r\n                            <div class=\"col-sm-12 col-md-12 col-lg-12\" s" +
"tyle=\"overflow:hidden;\">\r\n                                <h4 class=\"page-hea" +
"der\">\r\n                                    Viser adgangshistorik for ");
                    Write(Model.Student.FullName);
                    WriteLiteral("\r\n                                </h4>\r\n\r\n                                <ta" +
"ble class=\"table table-responsive\">\r\n");
                    // The null-conditional Count gives null for a missing list, and null > 0 is
                    // false. So a null HistoryConnection falls into the same "Ingen historiske
                    // henvisere fundet" row as an empty list.
                    if (Model.Student.HistoryConnection?.Count > 0)
                    {
                        WriteLiteral(@"                                        <tr>
                                            <th>Sagsbehandlernavn</th>
                                            <th>Start dato</th>
                                            <th>Slut dato</th>
                                            <th>Kategori</th>
                                            <th>Modul</th>
                                        </tr>
");
                        // Each connection becomes one row, in the order the list holds them:
                        // caseworker name, start date, end date, category and module.
                        foreach (var item in Model.Student.HistoryConnection)
                        {
                            WriteLiteral("                                            <tr>\r\n                                   " +
"             <td>\r\n                                                    ");
                            Write(item.FullName);
                            WriteLiteral("\r\n                                                </td>\r\n  " +
"                                              <td>\r\n                           " +
"                         ");
                            // StartDate is always present and is shown as dd-MM-yyyy.
                            Write(item.StartDate.ToString("dd-MM-yyyy"));
                            WriteLiteral("\r\n                                                </td>\r\n                " +
"                                <td>\r\n");
                            // EndDate is nullable. A connection with no end shows "Ingen slutdato"
                            // instead of a date; otherwise the value is unwrapped and formatted
                            // like the start date.
                            if (item.EndDate != null)
                            {
                                Write(((DateTime)item.EndDate).ToString("dd-MM-yyyy"));
                            }
                            else
                            {
                                WriteLiteral("                                                            <div>Ingen slutd" +
"ato</div>\r\n");
                            }
                            WriteLiteral("                                                </td>\r\n                " +
"                                <td>\r\n                                          " +
"          ");
                            Write(item.CategoryCode);
                            WriteLiteral("\r\n                                                </td>\r\n                " +
"                                <td>\r\n                                          " +
"          ");
                            Write(item.Module);
                            WriteLiteral("\r\n                                                </td>\r\n                " +
"                            </tr>\r\n");
                        }
                    }
                    else
                    {
                        WriteLiteral("                                        <tr>\r\n                          " +
"                  <td colspan=\"4\">Ingen historiske henvisere fundet</td>\r\n      " +
"                                  </tr>\r\n");
                    }
                    WriteLiteral("                                </table>\r\n                           " +
" </div>\r\n                        </div>\r\n                    </div>\r\n");
                }
            }
            WriteLiteral("\r\n");
            // The SMS table is written only when LanguageCenterFeatures is off, and the notes
            // panel below only when it is on, so exactly one of the two appears on the page.
            if (!GuardianWebCore.Settings.WebSettings[0].LanguageCenterFeatures)
            {
                // Only SmsEntries is passed on, wrapped in a new SmsTableViewModel.
                var smsTable = new SmsTableViewModel
                {
                    SmsEntries = Model.SmsEntries,
                };
                Write(await Html.PartialAsync("_SmsTable", smsTable));
            }
            WriteLiteral("\r\n");
            if (GuardianWebCore.Settings.WebSettings[0].LanguageCenterFeatures)
            {
                // The notes panel holds a text area, a create button and a table of existing notes
                // for this student.
                WriteLiteral("                <div class=\"panel panel-primary\">\r\n                    <div" +
" class=\"panel-heading\">\r\n                        Bemærkninger\r\n               " +
"     </div>\r\n                    <div class=\"panel-body\">\r\n                 " +
"       <div class=\"col-sm-12 col-md-12 col-lg-12\" style=\"overflow:hidden;\">\r\n " +
"                           <h4 class=\"page-header\">\r\n                         " +
"       Viser bemærkninger for ");
                Write(Model.Student.FullName);
                // The note input is not inside a form. btnCreateNote calls CreateNote on the
                // client, and the two alerts start hidden; their texts cover a failed save and an
                // empty field.
                WriteLiteral(@"
                            </h4>
                            <p>
                                Disse bemærkninger kan kun ses af sagsbehandlere, som har adgang til denne kursist.
                            </p>

                            <div>
                                <textarea class=""form-control form-control-lg"" rows=""3"" id=""notetext"" name=""notetext"" placeholder=""Indtast tekst"" style=""resize: none"" required></textarea>
                                <button type=""button"" id=""btnCreateNote"" class=""btn btn-default"" style=""float:right; margin-bottom: 5px; margin-top:5px;"" onclick=""CreateNote();"">Opret bemærkning</button>
                            </div>

                            <div>
                                <div class=""alert alert-danger"" id=""NoteCreateError"" role=""alert"" style=""display:none;"">
                                    Der er opstået en fejl, prøv igen!
                                </div>

                                <div class=""alert alert-warning");
                WriteLiteral("\" id=\"NoteCreateWarning\" role=\"alert\" style=\"display:none;\">\r\n                    " +
"                Indtast noget i feltet og prøv igen!\r\n                            " +
"    </div>\r\n                            </div>\r\n\r\n                            <" +
"table class=\"table table-responsive\">\r\n");
                // Model.Comments must not be null, since Count is read directly. An empty list
                // writes the single "Ingen noter fundet" row.
                if (Model.Comments.Count > 0)
                {
                    WriteLiteral(@"                                    <tr>
                                        <th class=""col-xs-3"">Dato</th>
                                        <th class=""col-xs-3"">Brugernavn</th>
                                        <th>Note</th>
                                        <th class=""col-xs-1""></th>
                                    </tr>
");
                    // Each note becomes one row with date, user name and message, all HTML-encoded
                    // by Write, plus a delete icon.
                    foreach (var item in Model.Comments)
                    {
                        WriteLiteral("                                        <tr>\r\n                           " +
"                 <td>\r\n                                                ");
                        Write(item.Notedate);
                        WriteLiteral("\r\n                                            </td>\r\n                   " +
"                         <td>\r\n                                                " +
"");
                        Write(item.PapUser);
                        WriteLiteral("\r\n                                            </td>\r\n                   " +
"                         <td>\r\n                                                " +
"");
                        Write(item.Message);
                        WriteLiteral("\r\n                                            </td>\r\n                   " +
"                         <td>\r\n                                                <" +
"i href=\"#\" data-href=\"");
                        // The delete address is the DeleteNote action URL carrying SLI_ID, followed
                        // by "&id=" and the note id, for example
                        // .../student/DeleteNote?SLI_ID=7&id=42. The appended "&" relies on SLI_ID
                        // already being in the query string. The icon itself only opens the
                        // #confirm-delete dialog, with the address held in data-href.
                        Write(Url.Action("DeleteNote", "student", new { SLI_ID = Model.Student.SLI_ID }));
                        WriteLiteral("&id=");
                        Write(item.Id);
                        WriteLiteral("\" style=\"cursor:pointer;\" data-toggle=\"modal\" data-target=\"#confirm-delete\"" +
" class=\"bi bi-trash-fill\"></i>\r\n                                            </td>\r\n" +
"                                        </tr>\r\n");
                    }
                }
                else
                {
                    WriteLiteral("                                    <tr>\r\n                                    " +
"    <td colspan=\"4\">Ingen noter fundet</td>\r\n                               " +
"     </tr>\r\n");
                }
                WriteLiteral("                            </table>\r\n                        </div>\r\n   " +
"                 </div>\r\n                </div>\r\n");
            }
            // The left column closes here, and the wider right column opens with the absence
            // panels.
            WriteLiteral(@"        </div>
        <div class=""col-sm-12 col-md-8"">
            <div class=""panel panel-primary"">
                <div class=""panel-heading"">
                    ");
            // The absence heading is TempData["AbsenceTableHeader"], written as encoded text.
            // Reading TempData marks the entry for removal after this request, but every later
            // read in the same request, including the two below, still sees it.
            Write(this.TempData["AbsenceTableHeader"]);
            WriteLiteral(@"
                </div>
                <div class=""panel-body"">
                    <div class=""col-sm-12 col-md-12 col-lg-12"">
                        <h4 class=""page-header"">
                            ");
            // The sub-heading text comes from the Language.Language resource class rather than a
            // literal.
            Write(Language.Language.AbsencePercentage);
            WriteLiteral(@"
                        </h4>
                    </div>

                    <div class=""col-sm-12 col-md-12 col-lg-2 h-100 align-middle text-center"">
                        <h1 style=""font-size:4rem !important;"">");
            // AbsencePercentAsString is shown as given, with a percent sign appended. The piechart
            // container beside it is empty when the page is rendered.
            Write(Model.Student.AbsencePercentAsString);
            WriteLiteral("%</h1>\r\n                    </div>\r\n\r\n                    <div class=\"col-sm-1" +
"2 col-md-12 col-lg-10\">\r\n                        <div id=\"piechart\">\r\n        " +
"                </div>\r\n                    </div>\r\n                </div>\r\n  " +
"          </div>\r\n            <div class=\"panel panel-primary\">\r\n               " +
" <div class=\"panel-heading\">\r\n                    ");
            // The weekly absence panel repeats the same TempData heading. Its barchartgraph
            // container is likewise empty when the page is rendered.
            Write(this.TempData["AbsenceTableHeader"]);
            WriteLiteral(@"
                </div>
                <div class=""panel-body"">
                    <div class=""col-sm-12 col-md-12 col-lg-12"">
                        <h4 class=""page-header"">
                            Fravær pr. uge
                        </h4>
                        <div id=""barchartgraph"">
                        </div>
                    </div>
                </div>
            </div>
            <div class=""panel panel-primary"">
                <div class=""panel-heading test-change"">
                    Fraværshændelser

                    <div style=""float: right;"">

                        <button onClick=""absenceEventsDownloadPdfFile()"" class=""btn btn-default btn-sm"" style=""color:black;"">
                            <i class=""bi bi-filetype-pdf""></i> PDF
                        </button>

                        <button onClick=""downloadCsvFile()"" class=""btn btn-default btn-sm"" style=""color:black;"">
                            <i class=""bi bi-file-earmark-spreadsheet-fill""></i> CSV
         " +
"               </button>\r\n\r\n                        <button onClick=\"openWind" +
"owForPrint()\" class=\"btn btn-default btn-sm\"><i class=\"bi bi-printer-fill\"></i>" +
" Print</button>\r\n                    </div>\r\n                    <div class=\"" +
"clearfix\"></div>\r\n                </div>\r\n                <div class=\"panel-bo" +
"dy\">\r\n                    <div class=\"col-sm-12 col-md-12 col-lg-12\" style=\"ov" +
"erflow:hidden;\">\r\n                        <h4 class=\"page-header\">Vælg til og f" +
"ra dato.</h4>\r\n                        <div class=\"card bg-light p-3\">\r\n\r\n    " +
"                        <div class=\"input-group\" style=\"width:100%;\">\r\n       " +
"                         ");
            // The absence event range is seeded from Model.DefaultStartDate and
            // Model.DefaultEndDate, not from ViewBag. Unlike the report range pickers, these set
            // no min, max, format or start view, only culture and week numbers.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("kendo-datepicker", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "f359835f8b51c7f638e969b19df3c89bab0b01ae6904489a7bd31b6bb76b290478109", scope.StartDateContentAsync);
            __Kendo_Mvc_TagHelpers_DatePickerTagHelper = CreateTagHelper<global::Kendo.Mvc.TagHelpers.DatePickerTagHelper>();
            __tagHelperExecutionContext.Add(__Kendo_Mvc_TagHelpers_DatePickerTagHelper);
            __Kendo_Mvc_TagHelpers_DatePickerTagHelper.Name = (string)__tagHelperAttribute_5.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_5);
            __Kendo_Mvc_TagHelpers_DatePickerTagHelper.Value = Model.DefaultStartDate;
            __tagHelperExecutionContext.AddTagHelperAttribute("value", __Kendo_Mvc_TagHelpers_DatePickerTagHelper.Value, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            BeginWriteTagHelperAttribute();
            // scope.Culture is already a string, so ToString yields the same text the report range
            // pickers received.
            WriteLiteral(scope.Culture.ToString());
            __tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
            __Kendo_Mvc_TagHelpers_DatePickerTagHelper.Culture = __tagHelperStringValueBuffer;
            __tagHelperExecutionContext.AddTagHelperAttribute("culture", __Kendo_Mvc_TagHelpers_DatePickerTagHelper.Culture, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            // WeekNumber adds a week number column to the calendar; both event range pickers set
            // it.
            __Kendo_Mvc_TagHelpers_DatePickerTagHelper.WeekNumber = true;
            __tagHelperExecutionContext.AddTagHelperAttribute("week-number", __Kendo_Mvc_TagHelpers_DatePickerTagHelper.WeekNumber, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n                                ");
            // The end picker mirrors the start picker, using its own name, callback
            // scope.EndDateContentAsync and Model.DefaultEndDate as its value.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("kendo-datepicker", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "f359835f8b51c7f638e969b19df3c89bab0b01ae6904489a7bd31b6bb76b290480892", scope.EndDateContentAsync);
            __Kendo_Mvc_TagHelpers_DatePickerTagHelper = CreateTagHelper<global::Kendo.Mvc.TagHelpers.DatePickerTagHelper>();
            __tagHelperExecutionContext.Add(__Kendo_Mvc_TagHelpers_DatePickerTagHelper);
            __Kendo_Mvc_TagHelpers_DatePickerTagHelper.Name = (string)__tagHelperAttribute_6.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_6);
            __Kendo_Mvc_TagHelpers_DatePickerTagHelper.Value = Model.DefaultEndDate;
            __tagHelperExecutionContext.AddTagHelperAttribute("value", __Kendo_Mvc_TagHelpers_DatePickerTagHelper.Value, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            BeginWriteTagHelperAttribute();
            WriteLiteral(scope.Culture.ToString());
            __tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
            __Kendo_Mvc_TagHelpers_DatePickerTagHelper.Culture = __tagHelperStringValueBuffer;
            __tagHelperExecutionContext.AddTagHelperAttribute("culture", __Kendo_Mvc_TagHelpers_DatePickerTagHelper.Culture, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            __Kendo_Mvc_TagHelpers_DatePickerTagHelper.WeekNumber = true;
            __tagHelperExecutionContext.AddTagHelperAttribute("week-number", __Kendo_Mvc_TagHelpers_DatePickerTagHelper.WeekNumber, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            // The Søg button calls loadAbsenceTableHtml. The container after it gets the id
            // absencetablecontainer and holds the table rendered below.
            WriteLiteral("\r\n                                <button type=\"submit\" name=\"submit\" onClick=\"" +
"loadAbsenceTableHtml()\" class=\"btn btn-default\">Søg</button>\r\n                 " +
"           </div>\r\n                        </div>\r\n                    </div>" +
"\r\n\r\n                    <div class=\"col-sm-12 col-md-12 col-lg-12\" style=\"ove" +
"rflow:hidden;\" id=\"absencetablecontainer\">\r\n                        ");
            // The first absence table is rendered on the server from Model.Lessons, with
            // IncludeName false. If TempData holds no header, it falls back to "Fravær for de
            // seneste 45 dage"; ToString is called only on a non-null value.
            Write(await Html.PartialAsync("_AbsenceTable", new AbsenceTableViewModel
            {
                IncludeName = false,
                Lessons = Model.Lessons,
                Student = Model.Student,
                Header = this.TempData["AbsenceTableHeader"]?.ToString() ?? "Fravær for de seneste 45 dage"
            }));
            WriteLiteral("\r\n                    </div>\r\n                </div>\r\n            </div>" +
"\r\n            <div class=\"panel panel-primary\">\r\n                <div clas" +
"s=\"panel-heading\">\r\n                    Skema\r\n                </div>\r\n      " +
"          <div class=\"panel-body\">\r\n                    <div class=\"col-sm-1" +
"2 col-md-12 col-lg-12\" style=\"overflow:hidden;\">\r\n                        <h" +
"4 class=\"page-header\">\r\n                            Skema for ");
            // The timetable heading names the student, and the scheduler follows directly below
            // it.
            Write(Model.Student.FullName);
            WriteLiteral("\r\n                        </h4>\r\n                        ");
            // The scheduler uses the same tag helper sequence as the pickers. Its inner content
            // comes from scope.ScheduleContentAsync, and its name comes from the same fixed
            // attribute the tooltip below uses.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("kendo-scheduler", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "f359835f8b51c7f638e969b19df3c89bab0b01ae6904489a7bd31b6bb76b290485226", scope.ScheduleContentAsync);
            __Kendo_Mvc_TagHelpers_SchedulerTagHelper = CreateTagHelper<global::Kendo.Mvc.TagHelpers.SchedulerTagHelper>();
            __tagHelperExecutionContext.Add(__Kendo_Mvc_TagHelpers_SchedulerTagHelper);
            __Kendo_Mvc_TagHelpers_SchedulerTagHelper.Name = (string)__tagHelperAttribute_53.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_53);
            // Date is the server's current time, so the timetable opens on the day the page is
            // rendered. StartTime sets the first visible hour to 07:00.
            __Kendo_Mvc_TagHelpers_SchedulerTagHelper.Date = DateTime.Now;
            __tagHelperExecutionContext.AddTagHelperAttribute("date", __Kendo_Mvc_TagHelpers_SchedulerTagHelper.Date, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            __Kendo_Mvc_TagHelpers_SchedulerTagHelper.StartTime = new DateTime(2013, 6, 13, 7, 00, 00);
            __tagHelperExecutionContext.AddTagHelperAttribute("start-time", __Kendo_Mvc_TagHelpers_SchedulerTagHelper.StartTime, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            // Height is fixed at 800 pixels, selection is turned off, and the view opens limited
            // to work hours.
            __Kendo_Mvc_TagHelpers_SchedulerTagHelper.Height = 800d;
            __tagHelperExecutionContext.AddTagHelperAttribute("height", __Kendo_Mvc_TagHelpers_SchedulerTagHelper.Height, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            __Kendo_Mvc_TagHelpers_SchedulerTagHelper.Selectable = false;
            __tagHelperExecutionContext.AddTagHelperAttribute("selectable", __Kendo_Mvc_TagHelpers_SchedulerTagHelper.Selectable, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            __Kendo_Mvc_TagHelpers_SchedulerTagHelper.ShowWorkHours = true;
            __tagHelperExecutionContext.AddTagHelperAttribute("show-work-hours", __Kendo_Mvc_TagHelpers_SchedulerTagHelper.ShowWorkHours, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            // Timezone and EventTemplate come from fixed attribute values; the template decides
            // how each timetable entry is drawn.
            __Kendo_Mvc_TagHelpers_SchedulerTagHelper.Timezone = (string)__tagHelperAttribute_54.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_54);
            __Kendo_Mvc_TagHelpers_SchedulerTagHelper.EventTemplate = (string)__tagHelperAttribute_55.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_55);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n                        ");
            // The tooltip's inner content callback is empty, so all it renders comes from its own
            // settings.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("kendo-tooltip", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "f359835f8b51c7f638e969b19df3c89bab0b01ae6904489a7bd31b6bb76b2904155030", async() => {
            }
            );
            __Kendo_Mvc_TagHelpers_TooltipTagHelper = CreateTagHelper<global::Kendo.Mvc.TagHelpers.TooltipTagHelper>();
            __tagHelperExecutionContext.Add(__Kendo_Mvc_TagHelpers_TooltipTagHelper);
            // The tooltip reuses the scheduler's name attribute, so it attaches to the scheduler's
            // element. Filter picks which elements inside it show the tooltip, the width is 350,
            // and the content comes from the template with the given id.
            __Kendo_Mvc_TagHelpers_TooltipTagHelper.Name = (string)__tagHelperAttribute_53.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_53);
            __Kendo_Mvc_TagHelpers_TooltipTagHelper.Filter = (string)__tagHelperAttribute_56.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_56);
            __Kendo_Mvc_TagHelpers_TooltipTagHelper.Position = (string)__tagHelperAttribute_57.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_57);
            __Kendo_Mvc_TagHelpers_TooltipTagHelper.Width = 350d;
            __tagHelperExecutionContext.AddTagHelperAttribute("width", __Kendo_Mvc_TagHelpers_TooltipTagHelper.Width, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            __Kendo_Mvc_TagHelpers_TooltipTagHelper.ContentTemplateId = (string)__tagHelperAttribute_58.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_58);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            // The day-by-day area is an empty white container inside a horizontally scrolling
            // wrapper, followed by buttons to print it or download it as an image.
            WriteLiteral("\r\n                    </div>\r\n                </div>\r\n            </div>\r\n  " +
"          <div class=\"panel\">\r\n                <div class=\"panel-heading\">\r\n  " +
"                  Dag for dag overblik\r\n                </div>\r\n              " +
"  <div class=\"panel-body\">\r\n                    <div style=\"overflow-x:auto;" +
"\">\r\n                        <div id=\"daytodaycontainer\" style=\"background:whi" +
"te;\"></div>\r\n                        <div style=\"margin-top: 10px\">\r\n        " +
"                    <button class=\"btn btn-default btn-sm\" onClick=\"printDayTo" +
"Day()\">\r\n                                <i class=\"bi bi-printer-fill\"></i> Udsk" +
"riv dag til dag rapport\r\n                            </button>\r\n             " +
"               <button class=\"btn btn-default btn-sm\" onClick=\"downloadDayToDay()\"" +
">\r\n                                <i class=\"bi bi-printer-fill\"></i> Download " +
"billed af dag til dag rapport\r\n                            </button>\r\n          " +
"              </div>\r\n                    </div>\r\n                </div>\r\n  " +
"          ");
            // The confirm-delete dialog is shared by every note row. Its Slet link has no href in
            // the markup, and the debug-url paragraph starts hidden and empty.
            WriteLiteral(@"</div>
        </div>
    </div>
</div>

<div class=""modal fade"" id=""confirm-delete"" tabindex=""-1"" role=""dialog"" aria-labelledby=""myModalLabel"" aria-hidden=""true"">
    <div class=""modal-dialog"">
        <div class=""modal-content"">
            <div class=""modal-header"">
                <button type=""button"" class=""close"" data-dismiss=""modal"" aria-hidden=""true"">&times;</button>
                <h4 class=""modal-title"" id=""myModalLabel"">Bekræft slettelse</h4>
            </div>

            <div class=""modal-body"">
                <p>Du er igang med at slette en note!</p>
                <p>Er du sikker på at du vil fortsætte?</p>
                <p style=""display:none;"" class=""debug-url""></p>
            </div>

            <div class=""modal-footer"">
                <button type=""button"" class=""btn btn-default"" data-dismiss=""modal"">Fortryd</button>
                <a class=""btn btn-danger btn-ok"">Slet</a>
            </div>
        </div>
    </div>
</div>

<script src=""https://unpkg.com/pako/dist/pako_deflate.min.js""></script>

");
            // Two inline script blocks follow, with bodies from scope.FirstScriptContentAsync and
            // scope.SecondScriptContentAsync. Each gets its type from a fixed attribute, and the
            // first also passes one plain HTML attribute through unchanged.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("script", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "f359835f8b51c7f638e969b19df3c89bab0b01ae6904489a7bd31b6bb76b2904159388", scope.FirstScriptContentAsync);
            __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.ScriptTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper);
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_59);
            __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper.Type = (string)__tagHelperAttribute_60.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_60);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n\r\n");
            // The second script block is written after the first, so anything it uses from the
            // first block is already defined when it runs in the browser.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("script", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "f359835f8b51c7f638e969b19df3c89bab0b01ae6904489a7bd31b6bb76b2904161266", scope.SecondScriptContentAsync);
            __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.ScriptTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper.Type = (string)__tagHelperAttribute_61.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_61);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n\r\n");
            // DefineSection only registers the Scripts callback. The layout runs it where it
            // renders that section, after this body has been written, so the scope it uses has
            // already been filled by the code above.
            DefineSection("Scripts", scope.ScriptsSectionAsync);
        }
        #pragma warning restore 1998
    }
}
#pragma warning restore 1591
