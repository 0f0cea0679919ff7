/*
 * Writes the student page's inline JavaScript by joining fixed script text with server values.
 * Each student action URL comes from Url.Action carrying the student's SLI_ID. Each client
 * function reads the two Kendo date pickers as MM-dd-yyyy and, for absence data, the ActivityType
 * select value. It then either loads the absence table into its container or opens a report in a
 * new tab. Server strings placed inside script literals pass through JavaScriptEncoder, and note
 * creation and deletion navigate to actions carrying ViewBag.SelectedActivityType.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Text.Encodings.Web;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;

    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Student/Index.cshtml")]
    internal sealed partial class Views_Student_Index : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<GuardianWebCore.ViewModels.StudentViewModel>
    {
        #pragma warning disable 1998
        /// <summary>
        /// Emits all functions as one continuous script; the culture argument reaches only
        /// sendCulture, whose returned object holds it under the key culture.
        /// </summary>
        private async Task WriteStudentScriptAsync(string culture)
        {
            // Every URL and the print heading below read this one student, and it is dereferenced
            // without a check, so a null Model.Student throws here.
            var student = Model.Student;
            // The download file name is the student's CPR when the first WebSettings entry has
            // UseCPR set, otherwise BirthDay; a null value becomes an empty name in the encoding
            // step below.
            var fileName = GuardianWebCore.Settings.WebSettings[0].UseCPR ? student.CPR : student.BirthDay;

            // dateToMvcDateFormat zero-pads month and day and joins them with dashes, so month
            // index 2 and day 5 give 03-05-yyyy; getMonth is zero-based, hence the +1.
            WriteLiteral("\r\n        function dateToMvcDateFormat(date) {\r\n            var mm = date.getMonth() + 1; // getMonth() is zero-based\r\n            var dd = date.getDate(); //day in two digits\r\n            return [\r\n                (mm > 9 ? '' : '0') + mm,\r\n                (dd > 9 ? '' : '0') + dd,\r\n                date.getFullYear()\r\n            ].join('-');\r\n        }\r\n\r\n        function getFromToUrl(baseUrl) {\r\n            var startTime = $(\"#startTime\").data(\"kendoDatePicker\").value();\r\n            var endTime = $(\"#endTime\").data(\"kendoDatePicker\").value();\r\n            var _filename = '");
            // JavaScript encoding keeps quotes or backslashes in the value from ending the
            // single-quoted literal that the preceding text opened.
            WriteLiteral(JavaScriptEncoder.Default.Encode(fileName ?? string.Empty));
            WriteLiteral("';\r\n\r\n            var parameters = {\r\n                startTime: dateToMvcDateFormat(startTime),\r\n                endTime: dateToMvcDateFormat(endTime),\r\n                filename: _filename\r\n            };\r\n\r\n            var url = baseUrl + \"&\" + $.param(parameters);\r\n            return url;\r\n        }\r\n\r\n        function loadAbsenceTableHtml() {\r\n            var baseUrl = \"");
            // The script appends every further parameter with &, relying on this action URL
            // already having a query part that holds SLI_ID.
            Write(Url.Action("AbsenceTableHtml", new { SLI_ID = student.SLI_ID }));
            // loadAbsenceTableHtml first copies the loadingdiv markup into the container, then
            // jQuery load replaces it with the fetched HTML; it sends dates and activityType but
            // no filename, unlike the requests built by getFromToUrl.
            WriteLiteral("\";\r\n            var startTime = $(\"#startTime\").data(\"kendoDatePicker\").value();\r\n            var endTime = $(\"#endTime\").data(\"kendoDatePicker\").value();\r\n\r\n            var parameters = {\r\n                startTime: dateToMvcDateFormat(startTime),\r\n                endTime: dateToMvcDateFormat(endTime)\r\n            };\r\n\r\n            var url = baseUrl + \"&\" + $.param(parameters);\r\n            var activityType = $(\"#ActivityType\").val() || \"All\";\r\n            url += \"&activityType=\" + activityType;\r\n            $(\"#absencetablecontainer\").html($(\"#loadingdiv\").html());\r\n            $(\"#absencetablecontainer\").load(url);\r\n        }\r\n\r\n        function absenceEventsDownloadPdfFile() {\r\n            var baseUrl = \"");
            Write(Url.Action("AbsenceEventsDownloadPdf", new { SLI_ID = student.SLI_ID }));
            // The absence PDF and the CSV add activityType after getFromToUrl, while the module
            // test and extended MA PDFs send only dates and filename.
            WriteLiteral("\";\r\n            var url = getFromToUrl(baseUrl);\r\n            var activityType = $(\"#ActivityType\").val() || \"All\";\r\n            url += \"&activityType=\" + activityType;\r\n            window.open(url, \"_blank\");\r\n        }\r\n\r\n        function moduleTestsDownloadPdfFile() {\r\n            var baseUrl = \"");
            Write(Url.Action("ModuleTestsDownloadPdf", new { SLI_ID = student.SLI_ID }));
            WriteLiteral("\";\r\n            var url = getFromToUrl(baseUrl);\r\n            window.open(url, \"_blank\");\r\n        }\r\n\r\n        function extendedMADownloadPdfFile(){\r\n            var baseUrl = \"");
            Write(Url.Action("ExtendedMaDownloadPdf", new { SLI_ID = student.SLI_ID }));
            WriteLiteral("\";\r\n            var url = getFromToUrl(baseUrl);\r\n            window.open(url, \"_blank\");\r\n        }\r\n\r\n        function downloadCsvFile() {\r\n            var baseUrl = \"");
            Write(Url.Action("DownloadCsv", new { SLI_ID = student.SLI_ID }));
            WriteLiteral("\";\r\n            var url = getFromToUrl(baseUrl);\r\n            var activityType = $(\"#ActivityType\").val() || \"All\";\r\n            url += \"&activityType=\" + activityType;\r\n            window.open(url, \"_blank\");\r\n        }\r\n\r\n        function sendCulture() {\r\n            return {\r\n                culture: \"");
            // The culture is encoded for a double-quoted JavaScript literal; null becomes an empty
            // culture.
            WriteLiteral(JavaScriptEncoder.Default.Encode(culture ?? string.Empty));
            WriteLiteral("\"\r\n            };\r\n        }\r\n\r\n        function openWindowForPrint() {\r\n            var myWindow = window.open('', '_blank');\r\n            var bodyHtml = document.getElementById(\"absencetable\").innerHTML;\r\n\r\n            bodyHtml = \"<h1 class='pageHeader'>\" + \"");
            // The name is HTML-encoded first because it is written as markup into the print
            // window, then JavaScript-encoded because that markup sits in a string literal; the
            // outer layer is removed when the script runs, the inner one when the HTML is parsed,
            // so the order matters.
            WriteLiteral(JavaScriptEncoder.Default.Encode(HtmlEncoder.Default.Encode(student.FullName ?? string.Empty)));
            // Each print function copies one table's innerHTML into a new window with a stylesheet
            // link and waits 100 ms before printing and closing, giving the window time to render;
            // only the absence print adds the student's name as a heading.
            WriteLiteral("\" + \"</h1>\" + bodyHtml;\r\n\r\n            var html = \"<html><head><link href='https://maxcdn.bootstrapcdn.com/bootstrap/3.3.7/css/bootstrap.min.css' rel='stylesheet' integrity='sha384-BVYiiSIFeK1dGmJRAkycuHAHRg32OmUcww7on3RYdg4Va+PmSTsz/K68vbdEjh4u' crossorigin='anonymous'></head><body>\" + bodyHtml + \"</body></html>\";\r\n            myWindow.document.write(html);\r\n            myWindow.document.close();\r\n            myWindow.focus();\r\n\r\n            setTimeout(function () {\r\n                myWindow.print();\r\n                myWindow.close();\r\n            }, 100);\r\n        }\r\n\r\n        function openWindowForModuleTestPrint() {\r\n            var myWindow = window.open('', '_blank');\r\n            var bodyHtml = document.getElementById(\"moduletests\").innerHTML;\r\n\r\n            var html = \"<html><head><link href='https://maxcdn.bootstrapcdn.com/bootstrap/3.3.7/css/bootstrap.min.css' rel='stylesheet' integrity='sha384-BVYiiSIFeK1dGmJRAkycuHAHRg32OmUcww7on3RYdg4Va+PmSTsz/K68vbdEjh4u' crossorigin='anonymous'></head><body>\" +");
            WriteLiteral(" bodyHtml + \"</body></html>\";\r\n            myWindow.document.write(html);\r\n            myWindow.document.close();\r\n            myWindow.focus();\r\n\r\n            setTimeout(function () {\r\n                myWindow.print();\r\n                myWindow.close();\r\n            }, 100);\r\n        }\r\n\r\n        function openWindowForExtendedMAPrint(){\r\n            var myWindow = window.open('', '_blank');\r\n            var bodyHtml = document.getElementById(\"extendedMA\").innerHTML;\r\n\r\n            var html = \"<html><head><link href='https://maxcdn.bootstrapcdn.com/bootstrap/3.3.7/css/bootstrap.min.css' rel='stylesheet' integrity='sha384-BVYiiSIFeK1dGmJRAkycuHAHRg32OmUcww7on3RYdg4Va+PmSTsz/K68vbdEjh4u' crossorigin='anonymous'></head><body>\" + bodyHtml + \"</body></html>\";\r\n            myWindow.document.write(html);\r\n            myWindow.document.close();\r\n            myWindow.focus();\r\n\r\n            setTimeout(function () {\r\n                myWindow.print();\r\n                myWindow.close();\r\n            }, 100);\r\n        }\r\n");
            // CreateNote shows NoteCreateWarning when the text box is empty and NoteCreateError
            // when no notetext element exists; otherwise it navigates to CreateNote with the text
            // appended as message.
            WriteLiteral("\r\n        function CreateNote() {\r\n            var text = document.getElementById(\"notetext\");\r\n\r\n            if (text) {\r\n                if (text.value !== \"\") {\r\n                    location.href = '");
            // The note actions receive the activity type that was selected when the page was
            // rendered, read from ViewBag.
            object createActivityType = ViewBag.SelectedActivityType;
            WriteLiteral(Url.Action("CreateNote", "student", new { SLI_ID = student.SLI_ID, activityType = createActivityType }));
            WriteLiteral("' + '&message=' + encodeURIComponent(text.value);\r\n                } else {\r\n                    $(\"#NoteCreateWarning\").show();\r\n                }\r\n            } else {\r\n                $(\"#NoteCreateError\").show();\r\n            }\r\n        }\r\n\r\n        function DeleteNote(id) {\r\n            if (id) {\r\n                location.href = '");
            // DeleteNote navigates only for a truthy id, so an id of 0 or an empty string does
            // nothing.
            object deleteActivityType = ViewBag.SelectedActivityType;
            WriteLiteral(Url.Action("DeleteNote", "student", new { SLI_ID = student.SLI_ID, activityType = deleteActivityType }));
            // When the confirm-delete modal opens, its OK button takes the data-href of the
            // element that opened it, and the debug-url element shows that address.
            WriteLiteral("' + '&id=' + id;\r\n            }\r\n        }\r\n\r\n        $('#confirm-delete').on('show.bs.modal', function (e) {\r\n            $(this).find('.btn-ok').attr('href', $(e.relatedTarget).data('href'));\r\n\r\n            $('.debug-url').html('Delete URL: <strong>' + $(this).find('.btn-ok').attr('href') + '</strong>');\r\n        });\r\n    ");
        }
        #pragma warning restore 1998
    }
}
#pragma warning restore 1591
