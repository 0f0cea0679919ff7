/*
 * Renders the staff profile page for one learner as HTML by writing literal markup and model
 * values into the response strictly in the order the calls run, so moving a call moves its output
 * on the page. The left column holds contact, enrolment, settings, grades, history and notes
 * panels, and the right column holds the absence figures, charts, events table, timetable and
 * day-to-day report. Many sections depend on the flags in the first WebSettings entry (UseCPR,
 * LanguageCenterFeatures, ExtendedMunicipalityAccess) and on ViewBag values the action must
 * supply. Tables come from partial views, and pickers and the scheduler come from Kendo tag
 * helpers that share one execution-context field. The culture string captured at the start is
 * reused by every date picker.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Threading.Tasks;
    using global::Microsoft.AspNetCore.Mvc;
    using global::Microsoft.AspNetCore.Mvc.Rendering;
    using global::Microsoft.AspNetCore.Mvc.ViewFeatures;
    using global::UMS.Data.Models.Absence;
#nullable restore
#line 1 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
using GuardianWebCore.BusinessLogic;

#line default
#line hidden
#nullable disable

    internal sealed partial class Views_Student_Index : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<GuardianWebCore.ViewModels.StudentViewModel>
    {
        #pragma warning disable 1998
        /// <summary>
        /// Builds the whole page in one pass: each WriteLiteral and Write appends to the output
        /// buffer, and each tag helper is run and written at the point where it appears. Razor
        /// suppresses warning 1998 here because the empty async lambdas passed to the tag helper
        /// scopes contain no await. The method itself awaits partial views and tag helper runs, so
        /// rendering can pause at those points but always keeps its order.
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
#nullable restore
#line 10 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
 
    // Reads the request thread's current culture name once, for example "da-DK", and keeps it in a
    // local. All four date pickers below receive this same value, so they always agree with each
    // other and with the thread culture that is active while the page renders.
    string culture = @System.Threading.Thread.CurrentThread.CurrentCulture.ToString();

            
            #line default
            #line hidden
            WriteLiteral("\r\n");
#nullable restore
#line 14 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
 // ViewBag.useDebug is dynamic and is used directly as the condition, so the action must store a
 // bool there. When true, only the script bundle served from the local development address is
 // emitted; when false, the packaged script and the site stylesheet are emitted instead.
 if (ViewBag.useDebug)
{

            
            #line default
            #line hidden
            WriteLiteral("    <script");
            // The last argument tells the page how many value parts will follow before
            // EndWriteAttribute; here a single part, the script address, fills the src attribute.
            BeginWriteAttribute("src", " src=\"", 400, "\"", 464, 1);
#nullable restore
#line 16 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
// Url.Content only rewrites paths that start with "~", so this absolute address is written into
// src unchanged.
WriteAttributeValue("", 406, Url.Content("https://localhost:3000/static/js/bundle.js"), 406, 58, false);

#line default
#line hidden
            EndWriteAttribute();
            WriteLiteral("></script>\r\n");
#nullable restore
#line 17 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
}
else
{

            
            #line default
            #line hidden
            WriteLiteral("    <script");
            BeginWriteAttribute("src", " src=\"", 500, "\"", 546, 1);
#nullable restore
#line 20 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
// Url.Content resolves the "~" against the application's base path, so the script still loads when
// the site runs under a virtual directory.
WriteAttributeValue("", 506, Url.Content("~/scripts/guardian-da.js"), 506, 40, false);

#line default
#line hidden
            EndWriteAttribute();
            // The stylesheet link is written only in this non-debug branch, so in debug mode the
            // page carries no stylesheet link of its own.
            WriteLiteral("></script>\r\n    <link");
            BeginWriteAttribute("href", " href=\"", 568, "\"", 609, 1);
#nullable restore
#line 21 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
WriteAttributeValue("", 575, Url.Content("~/css/guardian.css"), 575, 34, false);

#line default
#line hidden
            EndWriteAttribute();
            WriteLiteral(" rel=\"stylesheet\" />\r\n");
#nullable restore
#line 22 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
}

            
            #line default
            #line hidden
            WriteLiteral("\r\n");
#nullable restore
#line 24 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
ViewBag.Title = "Viser profil " + Model.Student.STUDIENR;

            
            #line default
            #line hidden
            // Opens the two-column layout: the left column, col-md-4, holds the profile and
            // settings panels and is closed further down before the col-md-8 absence column opens.
            WriteLiteral(@"
<div class=""student-info"">
    <div class=""row"">
        <div class=""col-sm-12 col-md-4"">
            <div class=""panel panel-default"">
                <div class=""panel-heading clearfix"">
                    <div class=""profile-image large""");
            // The style attribute is assembled from seven parts: the "background-image:" text, two
            // url(' openers, two resolved image paths and two closers, which matches the count of
            // 7 passed here.
            BeginWriteAttribute("style", " style=\"", 956, "\"", 1139, 7);
            WriteAttributeValue("", 964, "background-image:", 964, 17, true);
            WriteAttributeValue(" ", 981, "url(\'", 982, 6, true);
#nullable restore
#line 27 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
// Builds the per-learner photo path from the profile folder, the InifilePathAddon setting and
// STUDIENR; for an addon of "x/" and STUDIENR 123 the result is the resolved form of
// "~/assets/profile/x/123.jpg".
WriteAttributeValue("", 987, Url.Content("~/assets/profile/" + GuardianWebCore.Settings.InifilePathAddon + Model.Student.STUDIENR + ".jpg"), 987, 96, false);

#line default
#line hidden
            WriteAttributeValue("", 1083, "\'),", 1083, 3, true);
            WriteAttributeValue(" ", 1086, "url(\'", 1087, 6, true);
#nullable restore
#line 27 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
// The placeholder image is the second CSS background layer, so it lies under the learner's photo
// and is what shows when the photo file is missing and that layer draws nothing.
WriteAttributeValue("", 1092, Url.Content("~/assets/profile/no_pict.png"), 1092, 44, false);

#line default
#line hidden
            WriteAttributeValue("", 1136, "\');", 1136, 3, true);
            EndWriteAttribute();
            WriteLiteral("></div>\r\n                    <div class=\"name\">");
#nullable restore
#line 29 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
                                 // The learner's full name goes into the panel heading beside the
                                 // photo; Write HTML-encodes it, so markup in a name is shown as
                                 // text.
                                 Write(Model.Student.FullName);

            
            #line default
            #line hidden
            WriteLiteral(@"</div>
                </div>
                <div class=""panel-body"">                    
                    <h6>Kontaktinformation:</h6>
                    <ul class=""info"">
                        <li>
                            <span class=""attribute"">Adresse:</span>
                            <span class=""value"">
                                ");
#nullable restore
#line 35 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
                           // Address, postcode and city are written inline as one value span, with
                           // a line break after the address and a single space between postcode
                           // and city.
                           Write(Model.Student.Adresse);

            
            #line default
            #line hidden
            WriteLiteral("<br>\r\n                                ");
#nullable restore
#line 36 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
                           Write(Model.Student.PostNummer);

            
            #line default
            #line hidden
            WriteLiteral(" ");
#nullable restore
#line 36 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
                                                    Write(Model.Student.City);

            
            #line default
            #line hidden
            WriteLiteral("\r\n                            </span>\r\n                        </li>\r\n");
#nullable restore
#line 39 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
                         // The first WebSettings entry decides which identity line is shown: the
                         // CPR number when UseCPR is set, otherwise the birthday.
                         // Settings.WebSettings must therefore hold at least one entry for this
                         // page to render.
                         if (GuardianWebCore.Settings.WebSettings[0].UseCPR)
                        {

            
            #line default
            #line hidden
            WriteLiteral("                            <li>\r\n                                <span class=\"attribute\">CPR:</span>\r\n                                <span class=\"value\">\r\n");
#nullable restore
#line 43 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
                                     // The CPR value is formatted only when it has at least ten
                                     // characters; a shorter value leaves the value span empty.
                                     // The value is read without a null check, so
                                     // Model.Student.CPR must be non-null when UseCPR is on.
                                     if (Model.Student.CPR.Length >= 10)
                                    {

            
            #line default
            #line hidden
#nullable restore
#line 45 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
                                   // Splits the first ten characters into six, a dash and four;
                                   // for example "ABCDEFGHIJ" becomes "ABCDEF-GHIJ", and any
                                   // characters after the tenth are not shown.
                                   Write(Model.Student.CPR.Substring(0, 6) + "-" + Model.Student.CPR.Substring(6, 4));

            
            #line default
            #line hidden
#nullable restore
#line 45 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
                                                                                                                   }

            
            #line default
            #line hidden
            WriteLiteral("                                </span>\r\n                            </li>\r\n");
#nullable restore
#line 48 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
                        }
                        else
                        {

            
            #line default
            #line hidden
            WriteLiteral("                            <li>\r\n                                <span class=\"attribute\">Fødselsdag:</span>\r\n                                <span class=\"value\">\r\n                                    ");
#nullable restore
#line 52 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
                               // Used when CPR display is off; the birthday is written with its
                               // default string form, whatever type BirthDay holds.
                               Write(Model.Student.BirthDay);

            
            #line default
            #line hidden
            WriteLiteral("\r\n                                </span>\r\n                            </li>\r\n");
#nullable restore
#line 55 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
                        }

            
            #line default
            #line hidden
#nullable restore
#line 56 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
                         // The landline row is written only when the value differs from the empty
                         // string; the comparison is exact, so a value made only of spaces still
                         // produces a row.
                         if (Model.Student.PhoneNumber != "")
                        {

            
            #line default
            #line hidden
            WriteLiteral("                            <li>\r\n                                <span class=\"attribute\">Telefon:</span>\r\n                                <span class=\"value\">\r\n                                    ");
#nullable restore
#line 60 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
                               Write(Model.Student.PhoneNumber);

            
            #line default
            #line hidden
            WriteLiteral("\r\n                                </span>\r\n                            </li>\r\n");
#nullable restore
#line 63 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
                        }

            
            #line default
            #line hidden
#nullable restore
#line 64 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
                         // Same rule as the landline row: the mobile row appears for any value
                         // other than the empty string.
                         if (Model.Student.MobilePhone != "")
                        {

            
            #line default
            #line hidden
            WriteLiteral("                            <li>\r\n                                <span class=\"attribute\">Mobil:</span>\r\n                                <span class=\"value\">\r\n                                    ");
#nullable restore
#line 68 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
                               Write(Model.Student.MobilePhone);

            
            #line default
            #line hidden
            WriteLiteral("\r\n                                </span>\r\n                            </li>\r\n");
#nullable restore
#line 71 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
                        }

            
            #line default
            #line hidden
            // Closes the contact list and draws a rule that separates it from the enrolment
            // section, which follows only when language-centre features are on.
            WriteLiteral("                    </ul>\r\n                    <hr />\r\n");
#nullable restore
#line 75 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
                     // The whole enrolment block, with learner number, category, module, DU dates
                     // and caseworker, is written only when LanguageCenterFeatures is set in the
                     // first WebSettings entry.
                     if(GuardianWebCore.Settings.WebSettings[0].LanguageCenterFeatures)
                    {

            
            #line default
            #line hidden
            WriteLiteral(@"                        <h6>Kursistinformation:</h6>
                        <ul class=""info"">
                            <li>
                                <span class=""attribute"">
                                    Kursistnummer:
                                </span>
                                <span class=""value"">
                                    ");
#nullable restore
#line 84 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
                               Write(Model.Student.IDFromAdminSystem);

            
            #line default
            #line hidden
            WriteLiteral(@"
                                </span>
                            </li>
                            <li>
                                <span class=""attribute"">Kategori:</span>
                                <span class=""value"">
                                    ");
#nullable restore
#line 89 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
                               Write(Model.Student.CategoryCode);

            
            #line default
            #line hidden
            WriteLiteral("\r\n                                </span>\r\n                            </li>\r\n\r\n");
#nullable restore
#line 93 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
                             // The module and DU rows appear only when ExtendedMunicipalityAccess
                             // is off; when it is on, the extended municipal panel further down is
                             // shown instead, so a page never shows both.
                             if (!GuardianWebCore.Settings.WebSettings[0].ExtendedMunicipalityAccess)
                            {

            
            #line default
            #line hidden
#nullable restore
#line 96 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
                                 // The current module row is skipped when CurrentModule equals the
                                 // empty string; each of the three rows in this group is checked
                                 // on its own, so any subset of them can appear.
                                 if (Model.CurrentModule != "")
                                {

            
            #line default
            #line hidden
            WriteLiteral("                                    <li>\r\n                                        <span class=\"attribute\">Nuværende modul:</span>\r\n                                        <span class=\"value\">\r\n                                            ");
#nullable restore
#line 100 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
                                       Write(Model.CurrentModule);

            
            #line default
            #line hidden
            WriteLiteral("\r\n                                        </span>\r\n                                    </li>\r\n");
#nullable restore
#line 103 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
                                }

            
            #line default
            #line hidden
#nullable restore
#line 104 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
                                 // DuRetDate is already a string in the model and is written as
                                 // given; the row is skipped when it equals the empty string.
                                 if (Model.DuRetDate != "")
                                {

            
            #line default
            #line hidden
            WriteLiteral("                                    <li>\r\n                                        <span class=\"attribute\">DU-ret slutdato:</span>\r\n                                        <span class=\"value\">\r\n                                            ");
#nullable restore
#line 108 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
                                       Write(Model.DuRetDate);

            
            #line default
            #line hidden
            WriteLiteral("\r\n                                        </span>\r\n                                    </li>\r\n");
#nullable restore
#line 111 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
                                }

            
            #line default
            #line hidden
#nullable restore
#line 112 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
                                 // DuStartDate follows the same rule: written as given and left
                                 // out when it equals the empty string.
                                 if (Model.DuStartDate != "")
                                {

            
            #line default
            #line hidden
            WriteLiteral("                                    <li>\r\n                                        <span class=\"attribute\">DU startdato:</span>\r\n                                        <span class=\"value\">\r\n                                            ");
#nullable restore
#line 116 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
                                       Write(Model.DuStartDate);

            
            #line default
            #line hidden
            WriteLiteral("\r\n                                        </span>\r\n                                    </li>\r\n");
#nullable restore
#line 119 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
                                }
                            }

            
            #line default
            #line hidden
            WriteLiteral(@"
                            <li>
                                <span class=""attribute"">Nuværende sagsbehandler:</span>
                                <span class=""value"">
                                    ");
#nullable restore
#line 123 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
                               // Falls back to the fixed "no caseworker" text when
                               // CurrentCaseworker equals the empty string; the caseworker row
                               // itself is always present inside this block.
                               Write(Model.CurrentCaseworker != "" ? Model.CurrentCaseworker : "Ingen sagsbehandler");

            
            #line default
            #line hidden
            WriteLiteral("\r\n                                </span>\r\n                            </li>\r\n                        </ul>\r\n");
#nullable restore
#line 127 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
                    }

            
            #line default
            #line hidden
            WriteLiteral("                </div>\r\n            </div>\r\n\r\n");
#nullable restore
#line 131 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
             // The extended municipal panel needs both flags set; with LanguageCenterFeatures off
             // it is never shown, even when ExtendedMunicipalityAccess is on.
             if (GuardianWebCore.Settings.WebSettings[0].ExtendedMunicipalityAccess && GuardianWebCore.Settings.WebSettings[0].LanguageCenterFeatures)
            {

            
            #line default
            #line hidden
            WriteLiteral(@"                <div class=""panel panel-primary"" id=""extendedMA"">
                    <div class=""panel-heading hidden-print"">
                        Udvidet kommunalt data

                        <div style=""float: right;"">
                            <button onClick=""extendedMADownloadPdfFile()"" class=""btn btn-default btn-sm hidden-print"" style=""color:black;"">
                                <i class=""bi bi-filetype-pdf""></i> PDF
                            </button>

                            <button onClick=""openWindowForExtendedMAPrint()"" class=""btn btn-default btn-sm""><i class=""bi bi-printer-fill""></i> Print</button>
                        </div>
                        <div class=""clearfix""></div>
                    </div>
                    <div class=""panel-body"">
                        ");
#nullable restore
#line 148 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
                   // The panel body is rendered by the _ExtendedMA partial from
                   // Model.ExtendedMunicipalityAccess; the PDF and print buttons above it call
                   // page functions by name, so those names must stay in step with the page
                   // script.
                   Write(await Html.PartialAsync("_ExtendedMA", Model.ExtendedMunicipalityAccess));

            
            #line default
            #line hidden
            WriteLiteral(@"
                    </div>
                </div>
");
#nullable restore
#line 150 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
            }

            
            #line default
            #line hidden
            // Opens the settings panel whose activity-type and report-interval controls, together
            // with the custom date range, decide which figures the page requests.
            WriteLiteral(@"
            <div class=""panel panel-default"">
                <div class=""panel-heading"">
                    Indstillinger
                </div>
                <div class=""panel-body"">
                    <div class=""form-group"">
");
#nullable restore
#line 157 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
                    // Builds the activity-type choices before the feature check below, so the list
                    // is built on every request but rendered only when LanguageCenterFeatures is
                    // set.
                    List<SelectListItem> dropdownList = new List<SelectListItem>();
                    // ViewBag.ActivityTypeList must be an enumerable whose items expose an
                    // ActivityType member; each item becomes one option whose text and value are
                    // both that ActivityType.
                    foreach (var item in ViewBag.ActivityTypeList)
                    {
                        // An option is marked selected when its ActivityType equals
                        // ViewBag.SelectedActivityType; for a selection of "FVU", only the FVU
                        // option carries Selected.
                        dropdownList.Add(new SelectListItem
                        {
                            Text = item.ActivityType,
                            Value = item.ActivityType,
                            Selected = ViewBag.SelectedActivityType == item.ActivityType ? true : false

                        });
                    }

                    // Adds the "All" option at the head of the list so it appears first; it is
                    // selected when the stored selection is null, empty or "All". With "FVU"
                    // stored it stays unselected, so exactly one option is normally marked.
                    dropdownList.Insert(0, new SelectListItem
                        {
                            Text = "Alle",
                            Value = "All",
                            Selected = string.IsNullOrEmpty(ViewBag.SelectedActivityType) || ViewBag.SelectedActivityType == "All" ? true : false
                        });



            
            #line default
            #line hidden
            WriteLiteral("\r\n");
#nullable restore
#line 179 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
                     if (GuardianWebCore.Settings.WebSettings[0].LanguageCenterFeatures)
                    {

            
            #line default
            #line hidden
            WriteLiteral("                            <div class=\"col-xs-12 col-sm-12 nopadding\" style=\"padding-top:10px;\">\r\n                                <label for=\"ActivityType\">Aktivitetstype <i class=\"bi bi-info-circle-fill\" data-bs-toggle=\"tooltip\" data-container=\"body\" data-placement=\"top\" data-bs-title=\"Vælg om du vil se aktiviteten for DU, FVU, OBU, Kursushold (fx studiecenterhold) eller Alle.\"></i></label>\r\n                                ");
#nullable restore
#line 183 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
                            // Writes the select with name and id "ActivityType"; changing it calls
                            // onParamsChange(), which the custom-range Hent button also calls, so
                            // both paths reload with the same parameters.
                            Write(Html.DropDownList("ActivityType", dropdownList, new { @class = "form-control", @width = "100%", @onchange = "onParamsChange()" }));

            
            #line default
            #line hidden
            WriteLiteral("\r\n                            </div>\r\n");
#nullable restore
#line 185 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
                    }

            
            #line default
            #line hidden
            WriteLiteral("\r\n");
#nullable restore
#line 187 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
                         // Turns every ReportIntervalEnum value into an ID and Name pair, the ID
                         // being the enum's integer value and the Name coming from GetStringValue,
                         // in the order Enum.GetValues returns them.
                         var sortedList = Enum.GetValues(typeof(UMS.Data.Models.Absence.ReportIntervalEnum))
                                .Cast<UMS.Data.Models.Absence.ReportIntervalEnum>().Select(s => new { ID = (int)s, Name = s.GetStringValue() });

                        // Drops the option whose Name is "Mixed" and the one whose ID is 4; the
                        // remaining pairs become a SelectList that uses ID as the option value and
                        // Name as the text.
                        SelectList intervalList = new SelectList(sortedList.Where(x => x.Name != "Mixed" && x.ID != 4).ToList(), "ID", "Name");

                        // LanguageHelper.TranslateReportIntervalEnum receives the filtered list
                        // and the Danish language type, and its result is the list that is
                        // actually rendered.
                        SelectList intervalListTranslated = GuardianWebCore.Providers.LanguageHelper.TranslateReportIntervalEnum(intervalList, UMS.Common.LanguageTypes.Danish);
                    

            
            #line default
            #line hidden
            WriteLiteral("                        <div class=\"col-xs-12 col-sm-12 nopadding\">\r\n                            <label for=\"ReportInterval\">Rapportinterval</label>\r\n                            ");
#nullable restore
#line 195 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
                        // The report-interval select posts the integer enum ID as its value;
                        // changing it calls onReportIntervalChange(), not onParamsChange(), so a
                        // change of interval is handled on its own path.
                        Write(Html.DropDownList("ReportInterval", intervalListTranslated, new { @class = "form-control", @width = "100%", @onchange = "onReportIntervalChange()" }));

            
            #line default
            #line hidden
            // The custom-interval row starts hidden with display:none; it holds the from and to
            // pickers and the Hent button, and stays out of view until the page changes that
            // style.
            WriteLiteral(@"
                        </div>
                        <div class=""col-xs-12 col-sm-12"" id=""dvCustomInterval"" style=""display:none; padding-left: 0;"">
                            <div class=""col-xs-12 col-sm-5"">
                                <label for=""userpicker"">Fra dato </label>
                                ");
            // Opens a tag helper scope for the first date picker. Every tag helper below follows
            // the same steps: begin a scope, create the helper, set its properties and record them
            // as attributes, run it, fill its content if it left the content unchanged, write the
            // output, then end the scope.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("kendo-datepicker", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "f359835f8b51c7f638e969b19df3c89bab0b01ae6904489a7bd31b6bb76b290447972", async() => {
            }
            );
            // CreateTagHelper gives a fresh picker instance each time, so although the field is
            // reused by all four pickers, no setting carries over from one picker to the next.
            __Kendo_Mvc_TagHelpers_DatePickerTagHelper = CreateTagHelper<global::Kendo.Mvc.TagHelpers.DatePickerTagHelper>();
            __tagHelperExecutionContext.Add(__Kendo_Mvc_TagHelpers_DatePickerTagHelper);
            // The picker's name comes from a fixed attribute object held by the page; the second
            // picker uses a different one, so the two inputs can be told apart.
            __Kendo_Mvc_TagHelpers_DatePickerTagHelper.Name = (string)__tagHelperAttribute_0.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_0);
            // Opens a buffer so that the literal write below goes into a string instead of the
            // page; EndWriteTagHelperAttribute returns that string, which becomes the picker's
            // Culture.
            BeginWriteTagHelperAttribute();
#nullable restore
#line 204 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
WriteLiteral(culture);

#line default
#line hidden
#nullable disable
            __tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
            __Kendo_Mvc_TagHelpers_DatePickerTagHelper.Culture = __tagHelperStringValueBuffer;
            __tagHelperExecutionContext.AddTagHelperAttribute("culture", __Kendo_Mvc_TagHelpers_DatePickerTagHelper.Culture, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
#nullable restore
#line 204 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
// Start and Depth both set to Month keep the calendar on the month view, so the user picks
// individual days and can't stop at a month or year.
__Kendo_Mvc_TagHelpers_DatePickerTagHelper.Start = Kendo.Mvc.UI.CalendarView.Month;

#line default
#line hidden
#nullable disable
            __tagHelperExecutionContext.AddTagHelperAttribute("start", __Kendo_Mvc_TagHelpers_DatePickerTagHelper.Start, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
#nullable restore
#line 204 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
__Kendo_Mvc_TagHelpers_DatePickerTagHelper.Depth = Kendo.Mvc.UI.CalendarView.Month;

#line default
#line hidden
#nullable disable
            __tagHelperExecutionContext.AddTagHelperAttribute("depth", __Kendo_Mvc_TagHelpers_DatePickerTagHelper.Depth, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            // The display format comes from a shared attribute object; the "Til dato" picker
            // reuses the same one, so both interval pickers show dates the same way.
            __Kendo_Mvc_TagHelpers_DatePickerTagHelper.Format = (string)__tagHelperAttribute_1.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_1);
#nullable restore
#line 204 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
// The earliest selectable day is exactly ten years before today, counted from the server's local
// date when the page renders.
__Kendo_Mvc_TagHelpers_DatePickerTagHelper.Min = DateTime.Today.AddYears(-10);

#line default
#line hidden
#nullable disable
            __tagHelperExecutionContext.AddTagHelperAttribute("min", __Kendo_Mvc_TagHelpers_DatePickerTagHelper.Min, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
#nullable restore
#line 204 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
// The latest selectable day is today, so future dates can't be chosen; together with Min this
// gives a window of exactly ten years.
__Kendo_Mvc_TagHelpers_DatePickerTagHelper.Max = DateTime.Today;

#line default
#line hidden
#nullable disable
            __tagHelperExecutionContext.AddTagHelperAttribute("max", __Kendo_Mvc_TagHelpers_DatePickerTagHelper.Max, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            // Adds a plain HTML attribute that is passed straight to the output rather than set as
            // a picker property.
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_2);
#nullable restore
#line 204 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
// ViewBag.IntervalFromDate must hold a DateTime, since it is cast directly; the value is written
// as day-month-year with hyphens, for example 05-03-2021 for the fifth of March.
__Kendo_Mvc_TagHelpers_DatePickerTagHelper.Value = ((DateTime)ViewBag.IntervalFromDate).ToString("dd-MM-yyyy");

#line default
#line hidden
#nullable disable
            __tagHelperExecutionContext.AddTagHelperAttribute("value", __Kendo_Mvc_TagHelpers_DatePickerTagHelper.Value, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            // Runs the picker's processing with everything set above; its output replaces the
            // kendo-datepicker element.
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            // If the helper left the element content untouched, the empty child content is filled
            // in here so that the output can be written.
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            // Writes the finished picker markup into the page at this point, between the "Fra
            // dato" label and the closing div.
            Write(__tagHelperExecutionContext.Output);
            // Ending the scope restores the outer execution context, so the next Begin starts
            // clean.
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral(@"
                            </div>
                            <div class=""col-xs-12 col-sm-5"">
                                <label for=""userpicker"">Til dato </label>
                                ");
            // Second picker, the end of the custom interval; it is built exactly like the first,
            // with its own name attribute and a value taken from IntervalToDate.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("kendo-datepicker", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "f359835f8b51c7f638e969b19df3c89bab0b01ae6904489a7bd31b6bb76b290452958", async() => {
            }
            );
            __Kendo_Mvc_TagHelpers_DatePickerTagHelper = CreateTagHelper<global::Kendo.Mvc.TagHelpers.DatePickerTagHelper>();
            __tagHelperExecutionContext.Add(__Kendo_Mvc_TagHelpers_DatePickerTagHelper);
            __Kendo_Mvc_TagHelpers_DatePickerTagHelper.Name = (string)__tagHelperAttribute_3.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_3);
            BeginWriteTagHelperAttribute();
#nullable restore
#line 212 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
WriteLiteral(culture);

#line default
#line hidden
#nullable disable
            __tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
            __Kendo_Mvc_TagHelpers_DatePickerTagHelper.Culture = __tagHelperStringValueBuffer;
            __tagHelperExecutionContext.AddTagHelperAttribute("culture", __Kendo_Mvc_TagHelpers_DatePickerTagHelper.Culture, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
#nullable restore
#line 212 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
__Kendo_Mvc_TagHelpers_DatePickerTagHelper.Start = Kendo.Mvc.UI.CalendarView.Month;

#line default
#line hidden
#nullable disable
            __tagHelperExecutionContext.AddTagHelperAttribute("start", __Kendo_Mvc_TagHelpers_DatePickerTagHelper.Start, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
#nullable restore
#line 212 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
__Kendo_Mvc_TagHelpers_DatePickerTagHelper.Depth = Kendo.Mvc.UI.CalendarView.Month;

#line default
#line hidden
#nullable disable
            __tagHelperExecutionContext.AddTagHelperAttribute("depth", __Kendo_Mvc_TagHelpers_DatePickerTagHelper.Depth, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            // Uses the same format object as the "Fra dato" picker, so both ends of the range read
            // and display dates in one format.
            __Kendo_Mvc_TagHelpers_DatePickerTagHelper.Format = (string)__tagHelperAttribute_1.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_1);
#nullable restore
#line 212 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
__Kendo_Mvc_TagHelpers_DatePickerTagHelper.Min = DateTime.Today.AddYears(-10);

#line default
#line hidden
#nullable disable
            __tagHelperExecutionContext.AddTagHelperAttribute("min", __Kendo_Mvc_TagHelpers_DatePickerTagHelper.Min, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
#nullable restore
#line 212 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
__Kendo_Mvc_TagHelpers_DatePickerTagHelper.Max = DateTime.Today;

#line default
#line hidden
#nullable disable
            __tagHelperExecutionContext.AddTagHelperAttribute("max", __Kendo_Mvc_TagHelpers_DatePickerTagHelper.Max, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            // A different plain HTML attribute object from the first picker, written through as it
            // stands.
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_4);
#nullable restore
#line 212 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
// ViewBag.IntervalToDate must also hold a DateTime; it is formatted with the same day-month-year
// pattern as the start date.
__Kendo_Mvc_TagHelpers_DatePickerTagHelper.Value = ((DateTime)ViewBag.IntervalToDate).ToString("dd-MM-yyyy");

#line default
#line hidden
#nullable disable
            __tagHelperExecutionContext.AddTagHelperAttribute("value", __Kendo_Mvc_TagHelpers_DatePickerTagHelper.Value, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            // The Hent button calls onParamsChange(), the same handler as the activity-type
            // select, so a custom range is applied through the same path as a change of activity
            // type.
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
#nullable restore
#line 222 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
                     // The grades panel heading reads "module tests and exams" when
                     // language-centre features are on and "grades" otherwise; the table below is
                     // the same partial in both cases.
                     if(GuardianWebCore.Settings.WebSettings[0].LanguageCenterFeatures)
                    {

            
            #line default
            #line hidden
            WriteLiteral("                        ");
            WriteLiteral("Modultest og prøver\r\n");
#nullable restore
#line 225 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
                    }
                    else
                    {

            
            #line default
            #line hidden
            WriteLiteral("                        ");
            WriteLiteral("Karakterer\r\n");
#nullable restore
#line 229 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
                    }

            
            #line default
            #line hidden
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
#nullable restore
#line 241 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
               // The grades table is rendered by one partial from a view model that carries both
               // the grades and the learner, so that partial can show either form.
               Write(await Html.PartialAsync("_ModuleTestsOrGradesTable", new GuardianWebCore.ViewModels.ModuleTestOrGradesViewModel() { Grades = Model.Grades, Student = Model.Student }));

            
            #line default
            #line hidden
            WriteLiteral("\r\n                </div>\r\n            </div>\r\n\r\n");
#nullable restore
#line 245 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
             // With language-centre features on, the module-test partial is called and the
             // viewer's admin status is worked out to decide whether the access-history panel is
             // shown.
             if (GuardianWebCore.Settings.WebSettings[0].LanguageCenterFeatures)
            {
                Write(await Html.PartialAsync("_ModuleTestsTable", Model.ModuleTests));
                var original = false;

                // When ViewBag.OriginalUser is set, it is used instead of ViewBag.User, so the
                // admin check is made against OriginalUser. The dynamic value is converted to User
                // at run time, so it must be a User or null.
                GuardianWebCore.Models.User user = ViewBag.OriginalUser == null ? ViewBag.User : ViewBag.OriginalUser;
                // With neither ViewBag value set, user is null and original stays false, so the
                // history panel is left out.
                if (user != null)
                {
                    original = user.IsAdmin;
                }
                

            
            #line default
            #line hidden
#nullable restore
#line 255 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
                 // The access-history panel is written only when the chosen user's IsAdmin is
                 // true.
                 if (original)
                {

            
            #line default
            #line hidden
            WriteLiteral(@"                    <div class=""panel panel-primary"">
                        <div class=""panel-heading"">
                            Adgangshistorik
                        </div>
                        <div class=""panel-body"">
                            <div class=""col-sm-12 col-md-12 col-lg-12"" style=""overflow:hidden;"">
                                <h4 class=""page-header"">
                                    Viser adgangshistorik for ");
#nullable restore
#line 263 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
                                                       Write(Model.Student.FullName);

            
            #line default
            #line hidden
            WriteLiteral(@"
                                </h4>

                                <table class=""table table-responsive"">
");
#nullable restore
#line 266 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
                                     // The null-conditional makes a null HistoryConnection produce
                                     // a null count, and null > 0 is false, so a missing list
                                     // falls to the "no history" row in the same way as an empty
                                     // one.
                                     if (Model.Student.HistoryConnection?.Count > 0)
                                    {

            
            #line default
            #line hidden
            WriteLiteral(@"                                        <tr>
                                            <th>Sagsbehandlernavn</th>
                                            <th>Start dato</th>
                                            <th>Slut dato</th>
                                            <th>Kategori</th>
                                            <th>Modul</th>
                                        </tr>
");
#nullable restore
#line 274 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
                                         // Writes one row per history entry in the list's own
                                         // order, with name, start date, end date, category code
                                         // and module.
                                         foreach (var entry in Model.Student.HistoryConnection)
                                        {

            
            #line default
            #line hidden
            WriteLiteral("                                            <tr>\r\n                                                <td>\r\n                                                    ");
#nullable restore
#line 278 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
                                               Write(entry.FullName);

            
            #line default
            #line hidden
            WriteLiteral("\r\n                                                </td>\r\n                                                <td>\r\n                                                    ");
#nullable restore
#line 281 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
                                               // StartDate is formatted directly, so it always
                                               // holds a value; only the end date may be empty.
                                               Write(entry.StartDate.ToString("dd-MM-yyyy"));

            
            #line default
            #line hidden
            WriteLiteral("\r\n                                                </td>\r\n                                                <td>\r\n");
#nullable restore
#line 284 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
                                                     // An entry without an EndDate shows the "no end
                                                     // date" text instead of a date.
                                                     if (entry.EndDate.HasValue)
                                                    {

            
            #line default
            #line hidden
#nullable restore
#line 286 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
                                                   Write(entry.EndDate.Value.ToString("dd-MM-yyyy"));

            
            #line default
            #line hidden
#nullable restore
#line 287 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
                                                    }
                                                    else
                                                    {

            
            #line default
            #line hidden
            WriteLiteral("                                                            <div>Ingen slutdato</div>\r\n");
#nullable restore
#line 291 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
                                                    }

            
            #line default
            #line hidden
            WriteLiteral("                                                </td>\r\n                                                <td>\r\n                                                    ");
#nullable restore
#line 294 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
                                               Write(entry.CategoryCode);

            
            #line default
            #line hidden
            WriteLiteral("\r\n                                                </td>\r\n                                                <td>\r\n                                                    ");
#nullable restore
#line 297 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
                                               Write(entry.Module);

            
            #line default
            #line hidden
            WriteLiteral("\r\n                                                </td>\r\n                                            </tr>\r\n");
#nullable restore
#line 300 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
                                        }

                                    }
                                    else
                                    {

            
            #line default
            #line hidden
            // The placeholder row spans four columns, while the header row above has five.
            WriteLiteral("                                        <tr>\r\n                                            <td colspan=\"4\">Ingen historiske henvisere fundet</td>\r\n                                        </tr>\r\n");
#nullable restore
#line 306 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
                                    }

            
            #line default
            #line hidden
            WriteLiteral("                                </table>\r\n                            </div>\r\n                        </div>\r\n                    </div>\r\n");
#nullable restore
#line 311 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
                }

            }

            
            #line default
            #line hidden
            WriteLiteral("\r\n");
#nullable restore
#line 314 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
             // The SMS table is shown only when language-centre features are off, so it is the
             // counterpart of the notes panel below.
             if (!GuardianWebCore.Settings.WebSettings[0].LanguageCenterFeatures)
            {

            
            #line default
            #line hidden
#nullable restore
#line 316 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
           // Model.SmsEntries is passed to the _SmsTable partial wrapped in its own view model.
           Write(await Html.PartialAsync("_SmsTable", new GuardianWebCore.ViewModels.SmsTableViewModel() { SmsEntries = Model.SmsEntries }));

            
            #line default
            #line hidden
#nullable restore
#line 318 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
                      }

            
            #line default
            #line hidden
            WriteLiteral("\r\n");
#nullable restore
#line 320 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
             // The notes panel is written only with language-centre features on; its text says
             // notes are visible only to caseworkers with access to this learner.
             if(GuardianWebCore.Settings.WebSettings[0].LanguageCenterFeatures)
            {

            
            #line default
            #line hidden
            WriteLiteral(@"                <div class=""panel panel-primary"">
                    <div class=""panel-heading"">
                        Bemærkninger
                    </div>
                    <div class=""panel-body"">
                        <div class=""col-sm-12 col-md-12 col-lg-12"" style=""overflow:hidden;"">
                            <h4 class=""page-header"">
                                Viser bemærkninger for ");
#nullable restore
#line 328 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
                                                   Write(Model.Student.FullName);

            
            #line default
            #line hidden
            // The textarea and button carry fixed ids; CreateNote() is called by the button, and
            // the error and warning alerts stay hidden until shown from the page.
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
            WriteLiteral(@""" id=""NoteCreateWarning"" role=""alert"" style=""display:none;"">
                                    Indtast noget i feltet og prøv igen!
                                </div>
                            </div>

                            <table class=""table table-responsive"">
");
#nullable restore
#line 346 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
                                     // Model.Comments is read without a null check, so it must be
                                     // a list, even an empty one; with no entries, a single "no
                                     // notes" row is written.
                                     if (Model.Comments.Count > 0)
                                    {

            
            #line default
            #line hidden
            WriteLiteral(@"                                    <tr>
                                        <th class=""col-xs-3"">Dato</th>
                                        <th class=""col-xs-3"">Brugernavn</th>
                                        <th>Note</th>
                                        <th class=""col-xs-1""></th>
                                    </tr>
");
#nullable restore
#line 354 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
                                         foreach (var entry in Model.Comments)
                                        {

            
            #line default
            #line hidden
            WriteLiteral("                                        <tr>\r\n                                            <td>\r\n                                                ");
#nullable restore
#line 358 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
                                           // Date, user and message are each written with Write,
                                           // so note text typed by users is HTML-encoded and shows
                                           // as plain text.
                                           Write(entry.Notedate);

            
            #line default
            #line hidden
            WriteLiteral("\r\n                                            </td>\r\n                                            <td>\r\n                                                ");
#nullable restore
#line 361 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
                                           Write(entry.PapUser);

            
            #line default
            #line hidden
            WriteLiteral("\r\n                                            </td>\r\n                                            <td>\r\n                                                ");
#nullable restore
#line 364 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
                                           Write(entry.Message);

            
            #line default
            #line hidden
            WriteLiteral("\r\n                                            </td>\r\n                                            <td>\r\n                                                <i href=\"#\" data-href=\"");
#nullable restore
#line 367 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
                                                                  // Builds the delete target for this learner from the
                                                                  // DeleteNote action on the student controller, with
                                                                  // SLI_ID as the sli route value.
                                                                  Write(Url.Action("DeleteNote", "student", new { sli = Model.Student.SLI_ID}));

            
            #line default
            #line hidden
            // The note id is appended with "&", so it joins the query string that the sli value
            // produces; for a generated "/student/DeleteNote?sli=7" and note 3 the target is
            // "/student/DeleteNote?sli=7&id=3".
            WriteLiteral("&id=");
#nullable restore
#line 367 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
                                                                                                                  Write(entry.Id);

            
            #line default
            #line hidden
            // The trash icon holds its target in data-href and opens the confirm-delete modal at
            // the end of the page through data-toggle and data-target.
            WriteLiteral("\" style=\"cursor:pointer;\" data-toggle=\"modal\" data-target=\"#confirm-delete\" class=\"bi bi-trash-fill\"></i>\r\n                                            </td>\r\n                                        </tr>\r\n");
#nullable restore
#line 369 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
                                        }
                                    }
                                    else
                                    {

            
            #line default
            #line hidden
            // Written in place of the table rows when Comments is empty, so the table always has
            // at least one row.
            WriteLiteral("                                    <tr>\r\n                                        <td colspan=\"4\">Ingen noter fundet</td>\r\n                                    </tr>\r\n");
#nullable restore
#line 375 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
                                    }

            
            #line default
            #line hidden
            WriteLiteral("                            </table>\r\n                        </div>\r\n                    </div>\r\n                </div>\r\n");
#nullable restore
#line 380 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
            }

            
            #line default
            #line hidden
            // Closes the left column and opens the wider right column, where the absence data is
            // shown.
            WriteLiteral("        </div>\r\n        <div class=\"col-sm-12 col-md-8\">\r\n            <div class=\"panel panel-primary\">\r\n                <div class=\"panel-heading\">\r\n                    ");
#nullable restore
#line 384 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
               // The absence panel heading is whatever the action put in
               // TempData["AbsenceTableHeader"], written as it is, and empty when that entry is
               // absent; the same entry is read again twice further down in this request.
               Write(TempData["AbsenceTableHeader"]);

            
            #line default
            #line hidden
            WriteLiteral(@"
                </div>
                <div class=""panel-body"">
                    <div class=""col-sm-12 col-md-12 col-lg-12"">
                        <h4 class=""page-header"">
                            ");
#nullable restore
#line 388 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
                       // The heading text comes from the AbsencePercentage member of the Language
                       // class rather than a fixed string.
                       Write(Language.Language.AbsencePercentage);

            
            #line default
            #line hidden
            WriteLiteral(@"
                        </h4>
                    </div>

                    <div class=""col-sm-12 col-md-12 col-lg-2 h-100 align-middle text-center"">
                        <h1 style=""font-size:4rem !important;"">");
#nullable restore
#line 392 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
                                                          // AbsencePercentAsString is already formatted, and
                                                          // the percent sign is added as literal markup right
                                                          // after it.
                                                          Write(Model.Student.AbsencePercentAsString);

            
            #line default
            #line hidden
            // The piechart div is written empty and receives its chart from the page; renaming its
            // id breaks that link.
            WriteLiteral(@"%</h1>
                    </div>

                    <div class=""col-sm-12 col-md-12 col-lg-10"">
                        <div id=""piechart"">
                        </div>
                    </div>
                </div>
            </div>
            <div class=""panel panel-primary"">
                <div class=""panel-heading"">
                    ");
#nullable restore
#line 404 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
               // Reads the same TempData header as the first absence panel, so both panels show
               // the same period heading.
               Write(TempData["AbsenceTableHeader"]);

            
            #line default
            #line hidden
            // The weekly absence bar chart likewise lives in an empty div whose id is its only
            // hook.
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
                        </button>

                        <button onClick=""openWindowForPrint()"" class=""btn btn-default btn-sm""><i class=""bi bi-printer-fill""></i> Print</button>
                    </div>
                    <div class=""clearfix""></div>
                </div>
                <div class=""panel-body"">
                    <div class=""col-sm-12 col-md-12 col-lg-12"" style=""overflow:hidden;"">
                        <h4 class=""page-header"">Vælg til og fra dato.</h4>
                        <div class=""card bg-light p-3"">

                            <div class=""input-group"" style=""width:100%;"">
                                ");
            // Opens the start-date picker for the absence events; unlike the interval pickers it
            // sets no Min, Max or Format, so only the culture shapes how dates are entered.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("kendo-datepicker", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "f359835f8b51c7f638e969b19df3c89bab0b01ae6904489a7bd31b6bb76b290478225", async() => {
            }
            );
            __Kendo_Mvc_TagHelpers_DatePickerTagHelper = CreateTagHelper<global::Kendo.Mvc.TagHelpers.DatePickerTagHelper>();
            __tagHelperExecutionContext.Add(__Kendo_Mvc_TagHelpers_DatePickerTagHelper);
            // This picker's name comes from its own attribute object, separate from the interval
            // pickers, so its value is read on its own.
            __Kendo_Mvc_TagHelpers_DatePickerTagHelper.Name = (string)__tagHelperAttribute_5.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_5);
#nullable restore
#line 449 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
// Starts from Model.DefaultStartDate, assigned as it is with no formatting, unlike the interval
// pickers, which format a ViewBag date.
__Kendo_Mvc_TagHelpers_DatePickerTagHelper.Value = Model.DefaultStartDate;

#line default
#line hidden
#nullable disable
            __tagHelperExecutionContext.AddTagHelperAttribute("value", __Kendo_Mvc_TagHelpers_DatePickerTagHelper.Value, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            BeginWriteTagHelperAttribute();
#nullable restore
#line 451 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
// Uses the same culture string as the interval pickers.
WriteLiteral(culture.ToString());

#line default
#line hidden
#nullable disable
            __tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
            __Kendo_Mvc_TagHelpers_DatePickerTagHelper.Culture = __tagHelperStringValueBuffer;
            __tagHelperExecutionContext.AddTagHelperAttribute("culture", __Kendo_Mvc_TagHelpers_DatePickerTagHelper.Culture, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
#nullable restore
#line 452 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
// WeekNumber adds week numbers beside the calendar rows, which helps when picking ranges that
// match the weekly chart.
__Kendo_Mvc_TagHelpers_DatePickerTagHelper.WeekNumber = true;

#line default
#line hidden
#nullable disable
            __tagHelperExecutionContext.AddTagHelperAttribute("week-number", __Kendo_Mvc_TagHelpers_DatePickerTagHelper.WeekNumber, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n                                ");
            // End-date picker for the events; it mirrors the start picker, with its own name and
            // Model.DefaultEndDate.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("kendo-datepicker", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "f359835f8b51c7f638e969b19df3c89bab0b01ae6904489a7bd31b6bb76b290481011", async() => {
            }
            );
            __Kendo_Mvc_TagHelpers_DatePickerTagHelper = CreateTagHelper<global::Kendo.Mvc.TagHelpers.DatePickerTagHelper>();
            __tagHelperExecutionContext.Add(__Kendo_Mvc_TagHelpers_DatePickerTagHelper);
            __Kendo_Mvc_TagHelpers_DatePickerTagHelper.Name = (string)__tagHelperAttribute_6.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_6);
#nullable restore
#line 457 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
// Model.DefaultEndDate sets the initial end, so on first load the pickers show the same range as
// the table rendered below.
__Kendo_Mvc_TagHelpers_DatePickerTagHelper.Value = Model.DefaultEndDate;

#line default
#line hidden
#nullable disable
            __tagHelperExecutionContext.AddTagHelperAttribute("value", __Kendo_Mvc_TagHelpers_DatePickerTagHelper.Value, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            BeginWriteTagHelperAttribute();
#nullable restore
#line 459 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
WriteLiteral(culture.ToString());

#line default
#line hidden
#nullable disable
            __tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
            __Kendo_Mvc_TagHelpers_DatePickerTagHelper.Culture = __tagHelperStringValueBuffer;
            __tagHelperExecutionContext.AddTagHelperAttribute("culture", __Kendo_Mvc_TagHelpers_DatePickerTagHelper.Culture, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
#nullable restore
#line 460 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
__Kendo_Mvc_TagHelpers_DatePickerTagHelper.WeekNumber = true;

#line default
#line hidden
#nullable disable
            __tagHelperExecutionContext.AddTagHelperAttribute("week-number", __Kendo_Mvc_TagHelpers_DatePickerTagHelper.WeekNumber, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            // Søg calls loadAbsenceTableHtml(), which goes with the absencetablecontainer div
            // below; the server-rendered table is only the first content of that div.
            WriteLiteral(@"
                                <button type=""submit"" name=""submit"" onClick=""loadAbsenceTableHtml()"" class=""btn btn-default"">Søg</button>
                            </div>
                        </div>
                    </div>

                    <div class=""col-sm-12 col-md-12 col-lg-12"" style=""overflow:hidden;"" id=""absencetablecontainer"">
                        ");
#nullable restore
#line 490 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
                   // Renders the first absence table from Model.Lessons without the learner's
                   // name; when TempData has no header, the fixed heading for the last 45 days is
                   // used.
                   Write(await Html.PartialAsync("_AbsenceTable", new GuardianWebCore.ViewModels.AbsenceTableViewModel()
                   {
                       IncludeName = false,
                       Lessons = Model.Lessons,
                       Student = Model.Student,
                       Header = TempData["AbsenceTableHeader"]?.ToString() ?? "Fravær for de seneste 45 dage"
                   }));

            
            #line default
            #line hidden
            // Opens the timetable panel, titled with the learner's full name.
            WriteLiteral(@"
                    </div>
                </div>
            </div>
            <div class=""panel panel-primary"">
                <div class=""panel-heading"">
                    Skema
                </div>
                <div class=""panel-body"">
                    <div class=""col-sm-12 col-md-12 col-lg-12"" style=""overflow:hidden;"">
                        <h4 class=""page-header"">
                            Skema for ");
#nullable restore
#line 502 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
                               Write(Model.Student.FullName);

            
            #line default
            #line hidden
            WriteLiteral("\r\n                        </h4>\r\n                        ");
            // Opens the scheduler tag helper scope; the scheduler's name comes from an attribute
            // object that the tooltip below reuses.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("kendo-scheduler", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "f359835f8b51c7f638e969b19df3c89bab0b01ae6904489a7bd31b6bb76b290485350", async() => {
            }
            );
            __Kendo_Mvc_TagHelpers_SchedulerTagHelper = CreateTagHelper<global::Kendo.Mvc.TagHelpers.SchedulerTagHelper>();
            __tagHelperExecutionContext.Add(__Kendo_Mvc_TagHelpers_SchedulerTagHelper);
            // This name identifies the scheduler element; the tooltip is given the same name so
            // that it attaches to the scheduler.
            __Kendo_Mvc_TagHelpers_SchedulerTagHelper.Name = (string)__tagHelperAttribute_53.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_53);
#nullable restore
#line 507 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
// Opens the scheduler on the current server date and time when the page renders.
__Kendo_Mvc_TagHelpers_SchedulerTagHelper.Date = DateTime.Now;

#line default
#line hidden
#nullable disable
            __tagHelperExecutionContext.AddTagHelperAttribute("date", __Kendo_Mvc_TagHelpers_SchedulerTagHelper.Date, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
#nullable restore
#line 508 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
// Only the 07:00 time of day matters for where the visible day starts; the date is fixed, while
// the shown day comes from Date above.
__Kendo_Mvc_TagHelpers_SchedulerTagHelper.StartTime = new DateTime(2013, 6, 13, 7, 0, 0);

#line default
#line hidden
#nullable disable
            __tagHelperExecutionContext.AddTagHelperAttribute("start-time", __Kendo_Mvc_TagHelpers_SchedulerTagHelper.StartTime, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
#nullable restore
#line 509 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
// Fixes the scheduler at 800 pixels high so the timetable keeps its size whatever the number of
// events.
__Kendo_Mvc_TagHelpers_SchedulerTagHelper.Height = (800);

#line default
#line hidden
#nullable disable
            __tagHelperExecutionContext.AddTagHelperAttribute("height", __Kendo_Mvc_TagHelpers_SchedulerTagHelper.Height, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
#nullable restore
#line 510 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
// Selection is turned off, so clicking slots or events doesn't select them.
__Kendo_Mvc_TagHelpers_SchedulerTagHelper.Selectable = false;

#line default
#line hidden
#nullable disable
            __tagHelperExecutionContext.AddTagHelperAttribute("selectable", __Kendo_Mvc_TagHelpers_SchedulerTagHelper.Selectable, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
#nullable restore
#line 511 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
// ShowWorkHours starts the day and week views on business hours rather than the full 24 hours.
__Kendo_Mvc_TagHelpers_SchedulerTagHelper.ShowWorkHours = true;

#line default
#line hidden
#nullable disable
            __tagHelperExecutionContext.AddTagHelperAttribute("show-work-hours", __Kendo_Mvc_TagHelpers_SchedulerTagHelper.ShowWorkHours, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            // The timezone and the event template both come from fixed attribute objects of the
            // page.
            __Kendo_Mvc_TagHelpers_SchedulerTagHelper.Timezone = (string)__tagHelperAttribute_54.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_54);
            // The event template sets how each lesson block is drawn; the tooltip content below
            // uses its own separate template.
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
            // The tooltip scope's content lambda returns right away, so the tooltip element has no
            // child content of its own.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("kendo-tooltip", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "f359835f8b51c7f638e969b19df3c89bab0b01ae6904489a7bd31b6bb76b2904155168", async() => {
                return;
            }
            );
            __Kendo_Mvc_TagHelpers_TooltipTagHelper = CreateTagHelper<global::Kendo.Mvc.TagHelpers.TooltipTagHelper>();
            __tagHelperExecutionContext.Add(__Kendo_Mvc_TagHelpers_TooltipTagHelper);
            // Sharing the scheduler's name ties the tooltip to the scheduler element; the Filter
            // below chooses which elements inside it open the tooltip.
            __Kendo_Mvc_TagHelpers_TooltipTagHelper.Name = (string)__tagHelperAttribute_53.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_53);
            // Filter and Position come from fixed attribute objects and decide which hovered
            // elements trigger the tooltip and where it shows.
            __Kendo_Mvc_TagHelpers_TooltipTagHelper.Filter = (string)__tagHelperAttribute_56.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_56);
            __Kendo_Mvc_TagHelpers_TooltipTagHelper.Position = (string)__tagHelperAttribute_57.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_57);
#nullable restore
#line 514 "C:\react-docker\Guardian-ASPNetCore\Guardian.ASPNetCore\Views\Student\Index.cshtml"
// Tooltips are 350 pixels wide.
__Kendo_Mvc_TagHelpers_TooltipTagHelper.Width = (350);

#line default
#line hidden
#nullable disable
            __tagHelperExecutionContext.AddTagHelperAttribute("width", __Kendo_Mvc_TagHelpers_TooltipTagHelper.Width, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            // The tooltip body is rendered from a template found by this id, separate from the
            // scheduler's event template.
            __Kendo_Mvc_TagHelpers_TooltipTagHelper.ContentTemplateId = (string)__tagHelperAttribute_58.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_58);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            // Closes the timetable and adds the day-to-day panel: an empty container with a white
            // background, and print and download buttons that call functions by name.
            WriteLiteral("\r\n                    </div>\r\n                </div>\r\n            </div>\r\n            <div class=\"panel\">\r\n                <div class=\"panel-heading\">\r\n                    Dag for dag overblik\r\n                </div>\r\n                <div class=\"panel-body\">\r\n                    <div style=\"overflow-x:auto;\">\r\n                        <div id=\"daytodaycontainer\" style=\"background:white;\"></div>\r\n                        <div style=\"margin-top: 10px\">\r\n                            <button class=\"btn btn-default btn-sm\" onClick=\"printDayToDay()\">\r\n                                <i class=\"bi bi-printer-fill\"></i> Udskriv dag til dag rapport\r\n                            </button>\r\n                            <button class=\"btn btn-default btn-sm\" onClick=\"downloadDayToDay()\">\r\n                                <i class=\"bi bi-printer-fill\"></i> Download billed af dag til dag rapport\r\n                            </button>\r\n                        </div>\r\n                    </div>\r\n                </div>\r\n            ");
            // Closes both columns and adds the confirm-delete modal that the note trash icons
            // open; its Slet link holds no address in this markup.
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

<scrip");
            // Loads the pako deflate library from a public CDN before the two script blocks that
            // follow.
            WriteLiteral("t src=\"https://unpkg.com/pako/dist/pako_deflate.min.js\"></script>\r\n\r\n");
            // The first script block goes through the standard ScriptTagHelper with a plain HTML
            // attribute and a type property, each from fixed attribute objects.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("script", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "f359835f8b51c7f638e969b19df3c89bab0b01ae6904489a7bd31b6bb76b2904159527", async() => {
            }
            );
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
            // The second script block uses a different type attribute object; both blocks are
            // written at the end of the body markup, after every element they can refer to.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("script", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "f359835f8b51c7f638e969b19df3c89bab0b01ae6904489a7bd31b6bb76b2904161405", async() => {
            }
            );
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
            // Defines the Scripts section as empty, so a layout that renders this section gets
            // nothing from this page.
            DefineSection("Scripts", async() => {
            }
            );
        }
        #pragma warning restore 1998
    }
}
#pragma warning restore 1591
