/*
 * Renders the student page's head and script sections. It fills ViewData with localized titles,
 * headers and help texts and notes the current culture name. It then registers a "head" section
 * that picks a Kendo message file by culture, and a "scripts" section of browser functions. Those
 * functions read the startTime and endTime date pickers and build request URLs from action links
 * that carry the student's SLI_ID. With those URLs they load the absence table into a container,
 * open PDF or CSV downloads, print a panel in a new window, or go to the note create and delete
 * actions. The sections are only registered here; the layout runs them later.
 */
namespace AspNetCoreGeneratedDocument
{
    using GuardianWebCore;
    using GuardianWebCore.Entities;
    using GuardianWebCore.Security;
    using GuardianWebCore.Student_Filters;
    using GuardianWebCore.Utilities;
    using GuardianWebCore.ViewModels;
    using Kendo.Mvc.Export;
    using Kendo.Mvc.Infrastructure;
    using Kendo.Mvc.UI;
    using Kendo.Mvc.UI.Fluent;
    using Microsoft.AspNetCore.Authentication;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Localization;
    using Microsoft.AspNetCore.Mvc.ModelBinding;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.TagHelpers;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Razor;
    using Microsoft.AspNetCore.Razor.Runtime.TagHelpers;
    using Microsoft.AspNetCore.Routing;
    using Microsoft.AspNetCore.Http;
    using Microsoft.AspNetCore.Session;
    using Microsoft.Extensions.Configuration;
    using Microsoft.Extensions.FileProviders;
    using Microsoft.Extensions.Localization;
    using Microsoft.Extensions.Logging;
    using Microsoft.Extensions.Primitives;
    using System;
    using System.Threading.Tasks;
    using System.Text.Encodings.Web;

    [Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Student/Index.cshtml")]
    [System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed partial class Views_Student_Index : Microsoft.AspNetCore.Mvc.Razor.RazorPage<StudentViewModel>
    {
        #pragma warning disable 1998
        /// <summary>
        /// The page body itself is only line breaks. The section callbacks capture the local
        /// culture and Model and run only when the layout renders the sections, after this method
        /// has returned.
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n");


  
    // Localizer looks each key up for the current UI culture, and the results go into ViewData so
    // the layout and partials can read them by key, such as "Title".
    ViewData["Title"] = Localizer["Student"];
    ViewData["Info"] = Localizer["Selected student"];

    ViewData["Header1"] = Localizer["Register New Absence"];
    ViewData["Header2"] = Localizer["View All absence"];
    ViewData["Header3"] = Localizer["Activity Types for All Absence"];
    ViewData["Header4"] = Localizer["Notes about the student"];

    // Each long English sentence is itself the localization key, so editing its wording changes
    // the key, and a translation stored under the old text would no longer be found.
    ViewData["DescriptionBox1"] = Localizer["To register new absence, select the type of activity \"Normal activity\", \"Module tests\" or \"Study tours (Rejsehold)\" where the student is not present. Time period must be between a start and end date. If there already exist an absence for the selected period it will still be possible to add a new absence. The table at the bottom will update when the database has been updated."];
    ViewData["DescriptionBox2"] = Localizer["The table shows all the absence for a pupil in the selected time period. If there are weekly module tests in a course, an extra table is also shown here. The table is divided into a table for normal activities and one for the module tests."];
    
    ViewData["DescriptionBox3"] = Localizer["The two tables for the view of absence for a pupil can both be seen in two formats. Either as an overview with only summarized absence per day or as a more detailed picture."];

    ViewData["DescriptionBox4"] = Localizer["Notes are private notes to other teachers and to leaders. It can be a teacher writing to another teacher about something special that the teacher should think about."];

    ViewData["DescriptionHeader1"] = Localizer["Register new absence"];
    ViewData["DescriptionHeader2"] = Localizer["View all absence"];
    ViewData["DescriptionHeader3"] = Localizer["Views for all absence"];
    ViewData["DescriptionHeader4"] = Localizer["Notes about the pupil"];

    // This gives a name such as "da-DK" or "en-GB". It is read once, and both section callbacks
    // below use this captured value.
    var culture = System.Globalization.CultureInfo.CurrentCulture.Name;
  

            WriteLiteral("\r\n");
            DefineSection("head", async () => {
                WriteLiteral("\r\n");
                 // Only a culture named exactly "da-DK" gets the Danish Kendo messages; every
                 // other culture, including a bare "da", falls back to the en-GB file.
                 if (string.Compare(culture, "da-DK") == 0)
                {

                    // This relative path resolves from the page's own URL, two directory levels
                    // up, not from the application root.
                    WriteLiteral("\r\n    <script src=\"../../kendo/messages/kendo.messages.da-DK.min.js\"></script>\r\n");
                }
                else
                {
                    WriteLiteral("    <script src=\"../../kendo/messages/kendo.messages.en-GB.min.js\"></script>\r\n");
                }

                WriteLiteral("\r\n");
            }
            );
            WriteLiteral("\r\n");
            DefineSection("scripts", async() => {
                // The Kendo bundle is loaded before the functions because they call
                // data("kendoDatePicker") on the pickers. dateToMvcDateFormat builds
                // month-day-year: getMonth() returns 2 for March, so mm is 3 and is padded to
                // "03", day 5 becomes "05", and the result is "03-05-" followed by the four-digit
                // year.
                WriteLiteral(@"
    <script src=""https://kendo.cdn.telerik.com/2019.3.1023/js/kendo.all.min.js""></script>

    <script type=""text/javascript"">
        function dateToMvcDateFormat(date) {
            var mm = date.getMonth() + 1; // getMonth() is zero-based
            var dd = date.getDate(); //day in two digits
            return [
                (mm > 9 ? '' : '0') + mm,
                (dd > 9 ? '' : '0') + dd,
                date.getFullYear()
            ].join('-');
        }

        function getFromToUrl(baseUrl) {
            var startTime = $(""#startTime"").data(""kendoDatePicker"").value();
            var endTime = $(""#endTime"").data(""kendoDatePicker"").value();
            var _filename = '");
                // The filename is the CPR when UseCPR is on and otherwise the birthday through
                // Convert.ToString. A null turns into an empty string, and JavaScriptEncoder
                // escapes the value so it stays inside the single-quoted script string.
                WriteLiteral(System.Text.Encodings.Web.JavaScriptEncoder.Default.Encode(Convert.ToString(GuardianWebCore.Settings.WebSettings[0].UseCPR ? Model.Student.CPR : Model.Student.BirthDay) ?? string.Empty));
                WriteLiteral(@"';

            var parameters = {
                startTime: dateToMvcDateFormat(startTime),
                endTime: dateToMvcDateFormat(endTime),
                filename: _filename
            };

            var url = baseUrl + ""&"" + $.param(parameters);
            return url;
        }

        function loadAbsenceTableHtml() {
            var baseUrl = """);
                // Url.Action returns a URL that already has sli_ID in its query string, which is
                // why the parameters below are appended with "&" rather than "?".
                Write(Url.Action("AbsenceTableHtml", new { sli_ID = Model.Student.SLI_ID }));
                // The loading div's markup is copied in first, and jQuery load then replaces the
                // container with the server's HTML response. The activity type comes from the
                // ActivityType select and is appended after the dates.
                WriteLiteral(@""";
            var startTime = $(""#startTime"").data(""kendoDatePicker"").value();
            var endTime = $(""#endTime"").data(""kendoDatePicker"").value();

            var parameters = {
                startTime: dateToMvcDateFormat(startTime),
                endTime: dateToMvcDateFormat(endTime)
            };

            var url = baseUrl + ""&"" + $.param(parameters);
            var activityType = document.getElementById(""ActivityType"").value;
            url += ""&activityType="" + activityType;
            $(""#absencetablecontainer"").html($(""#loadingdiv"").html());
            $(""#absencetablecontainer"").load(url);
        }

        function absenceEventsDownloadPdfFile() {
            var baseUrl = """);
                // Among the download functions, only the absence-events PDF and the CSV add
                // activityType. The module-test and extended PDFs send just the dates and the
                // filename from getFromToUrl.
                Write(Url.Action("AbsenceEventsDownloadPdf", new { sli_ID = Model.Student.SLI_ID }));
                WriteLiteral(@""";
            var url = getFromToUrl(baseUrl);
            var activityType = document.getElementById(""ActivityType"").value;
            url += ""&activityType="" + activityType;
            window.open(url, ""_blank"");
        }

        function moduleTestsDownloadPdfFile() {
            var baseUrl = """);
                Write(Url.Action("ModuleTestsDownloadPdf", new { sli_ID = Model.Student.SLI_ID }));
                WriteLiteral(@""";
            var url = getFromToUrl(baseUrl);
            window.open(url, ""_blank"");
        }

        function extendedMADownloadPdfFile(){
            var baseUrl = """);
                Write(Url.Action("ExtendedMaDownloadPdf", new { sli_ID = Model.Student.SLI_ID }));
                WriteLiteral(@""";
            var url = getFromToUrl(baseUrl);
            window.open(url, ""_blank"");
        }

        function downloadCsvFile() {
            var baseUrl = """);
                Write(Url.Action("DownloadCsv", new { sli_ID = Model.Student.SLI_ID }));
                WriteLiteral(@""";
            var url = getFromToUrl(baseUrl);
            var activityType = document.getElementById(""ActivityType"").value;
            url += ""&activityType="" + activityType;
            window.open(url, ""_blank"");
        }

        function sendCulture() {
            return {
                culture: """);
                // Write HTML-encodes the culture name here, and sendCulture returns it wrapped in
                // an object, for example { culture: "da-DK" }.
                Write(culture);
                WriteLiteral(@"""
            };
        }

        function openWindowForPrint() {
            var myWindow = window.open('', '_blank');
            var bodyHtml = document.getElementById(""absencetable"").innerHTML;

            bodyHtml = ""<h1 class='pageHeader'>"" + """);
                // The name is HTML-encoded first because it lands inside the h1 markup of the
                // print window, then JavaScript-encoded so it fits the string literal. Swapping
                // the two steps would change what reaches the markup.
                WriteLiteral(System.Text.Encodings.Web.JavaScriptEncoder.Default.Encode(System.Text.Encodings.Web.HtmlEncoder.Default.Encode(Model.Student.FullName ?? string.Empty)));
                // Each print function copies a panel's innerHTML into a new window that links a
                // Bootstrap stylesheet. It closes the document, then prints and closes the window
                // in a 100 ms timeout, so printing runs after the current script has finished.
                WriteLiteral(@""" + ""</h1>"" + bodyHtml;

            var html = ""<html><head><link href='https://maxcdn.bootstrapcdn.com/bootstrap/3.3.7/css/bootstrap.min.css' rel='stylesheet' integrity='sha384-BVYiiSIFeK1dGmJRAkycuHAHRg32OmUcww7on3RYdg4Va+PmSTsz/K68vbdEjh4u' crossorigin='anonymous'></head><body>"" + bodyHtml + ""</body></html>"";
            myWindow.document.write(html);
            myWindow.document.close();
            myWindow.focus();

            setTimeout(function () {
                myWindow.print();
                myWindow.close();
            }, 100);
        }

        function openWindowForModuleTestPrint() {
            var myWindow = window.open('', '_blank');
            var bodyHtml = document.getElementById(""moduletests"").innerHTML;

            var html = ""<html><head><link href='https://maxcdn.bootstrapcdn.com/bootstrap/3.3.7/css/bootstrap.min.css' rel='stylesheet' integrity='sha384-BVYiiSIFeK1dGmJRAkycuHAHRg32OmUcww7on3RYdg4Va+PmSTsz/K68vbdEjh4u' crossorigin='anonymous'></head><body>"" + bodyHtml + ""</body></html>"";
            myWindow.document.write(html);
            myWindow.document.close();
            myWindow.focus();

            setTimeout(function () {
                myWindow.print();
                myWindow.close();
            }, 100);
        }

        function openWindowForExtendedMAPrint(){
            var myWindow = window.open('', '_blank');
            var bodyHtml = document.getElementById(""extendedMA"").innerHTML;

            var html = ""<html><head><link href='https://maxcdn.bootstrapcdn.com/bootstrap/3.3.7/css/bootstrap.min.css' rel='stylesheet' integrity='sha384-BVYiiSIFeK1dGmJRAkycuHAHRg32OmUcww7on3RYdg4Va+PmSTsz/K68vbdEjh4u' crossorigin='anonymous'></head><body>"" + bodyHtml + ""</body></html>"";
            myWindow.document.write(html);
            myWindow.document.close();
            myWindow.focus();

            setTimeout(function () {
                myWindow.print();
                myWindow.close();
            }, 100);
        }

        function CreateNote() {
            var text = document.getElementById(""notetext"");

            if (text) {
                if (text.value !== """") {
                    location.href = '");
                // The create URL carries sli_ID and the selected activity type, and the note text
                // is appended through encodeURIComponent. An empty textarea shows
                // NoteCreateWarning; if no textarea is found, NoteCreateError is shown instead.
                WriteLiteral(System.Text.Encodings.Web.JavaScriptEncoder.Default.Encode(Url.Action("CreateNote", "student", new { sli_ID = Model.Student.SLI_ID, activityType = ViewBag.SelectedActivityType }) ?? string.Empty));
                WriteLiteral(@"' + '&message=' + encodeURIComponent(text.value);
                } else {
                    $(""#NoteCreateWarning"").show();
                }
            } else {
                $(""#NoteCreateError"").show();
            }
        }

        function DeleteNote(id) {
            if (id) {
                location.href = '");
                // DeleteNote navigates only for a truthy id, so 0, an empty string or undefined
                // does nothing. When the confirm-delete dialog opens, its handler copies the
                // clicked element's data-href into the Slet button and echoes it into .debug-url.
                WriteLiteral(System.Text.Encodings.Web.JavaScriptEncoder.Default.Encode(Url.Action("DeleteNote", "student", new { sli_ID = Model.Student.SLI_ID, activityType = ViewBag.SelectedActivityType }) ?? string.Empty));
                WriteLiteral(@"' + '&id=' + id;
            }
        }

        $('#confirm-delete').on('show.bs.modal', function (e) {
            $(this).find('.btn-ok').attr('href', $(e.relatedTarget).data('href'));

            $('.debug-url').html('Delete URL: <strong>' + $(this).find('.btn-ok').attr('href') + '</strong>');
        });
    ");
                WriteLiteral("</script>\r\n");
            }
            );
            WriteLiteral("\r\n");
        }
        #pragma warning restore 1998
    }
}
