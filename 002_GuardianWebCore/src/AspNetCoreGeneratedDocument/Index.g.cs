#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    #line default
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Authorization;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Localization;
    using Microsoft.AspNetCore.Mvc.Razor;
    using Microsoft.AspNetCore.Razor.Hosting;
    using GuardianWebCore;
    #line default
    using GuardianWebCore.ViewModels;
    using Kendo.Mvc.UI;
    using GuardianWebCore.Authorization;
    using GuardianWebCore.Models;
    using System.Web;
    using X.PagedList;
    using X.PagedList.Mvc.Core;
    using GuardianWebCore.ViewModels;
    using NorvaRia.Common;
    using Microsoft.AspNetCore.Http;
    using Microsoft.Extensions.Options;
    using GuardianWebCore.Settings;
    using Microsoft.AspNetCore.Http.Extensions;

    internal sealed partial class Views_Student_Index : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<StudentViewModel>
    #nullable restore
    {
        #pragma warning disable 1998
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n    function onError(e) {\r\n        this.cancelChanges();\r\n\r\n        var errorMessage = \"\";\r\n        if (e.errors) {\r\n            for (var error in e.errors) {\r\n                errorMessage += e.errors[error].errors[0] + \" \";\r\n            }\r\n        }\r\n\r\n        if (errorMessage != \"\") {\r\n            console.log(errorMessage);\r\n        }\r\n    }\r\n\r\n    function getChartURL(chartName) {\r\n        var activityType = document.getElementById(\"ActivityType\").value;\r\n        var reportInterval = document.getElementById(\"ReportInterval\").value;\r\n        var fromDate = \"\", toDate = \"\";\r\n\r\n        if (reportInterval === \"0\") {\r\n            fromDate = document.getElementById(\"fromDate\").value;\r\n            toDate = document.getElementById(\"toDate\").value;\r\n        }\r\n\r\n        var url = \"\";\r\n        if (chartName === \"BarChartData\")\r\n            url = \"");
            Write(Url.Action("BarChartData", new { SLI_ID = Model.Student.SLI_ID }));
            WriteLiteral("\";\r\n        else\r\n            url = \"");
            Write(Url.Action("PieChartData", new { SLI_ID = Model.Student.SLI_ID }));
            WriteLiteral("\";\r\n\r\n        url += \"&activityType=\" + activityType;\r\n        url += \"&reportInterval=\" + reportInterval;\r\n        url += \"&fromDate=\" + fromDate;\r\n        url += \"&toDate=\" + toDate;\r\n\r\n        return url;\r\n    }\r\n\r\n    function barChart() {\r\n        if (window.renderBarchart) {\r\n            var barchart = document.getElementById(\"barchartgraph\");\r\n            var url = getChartURL(\"BarChartData\");\r\n            window.renderBarchart(barchart, url);\r\n        }\r\n    };\r\n\r\n    function pieChart() {\r\n        if (window.renderPieChart) {\r\n            var piechart = document.getElementById(\"piechart\");\r\n            var url = getChartURL(\"PieChartData\");\r\n            window.renderPieChart(piechart, url);\r\n        };\r\n    };\r\n\r\n    function onParamsChange() {\r\n        var activityType = document.getElementById(\"ActivityType\").value;\r\n        var id = \"");
#nullable restore
#line 55 "C:\Users\User\source\Modified\webV10\Guardian\GuardianWebCore\Views\Student\Index.cshtml"
             Write(ViewBag.SLI_ID);

#line default
#line hidden
#nullable disable
            WriteLiteral(@""";
        select(id, activityType);
    }

    function onReportIntervalChange() {
        var reportInterval = document.getElementById(""ReportInterval"").value;
        if (reportInterval === ""0"" || reportInterval === ""10"") {
            if (reportInterval === ""0"")
                $('#dvCustomInterval').show();
        }
        else
            onParamsChange();
    }

    function printDayToDay() {
        var daytodaycontainer = document.getElementById(""daytodaycontainer"");
        if (window.printReport) {
            printReport(daytodaycontainer)
        }
    }

    function downloadDayToDay() {
        var daytodaycontainer = document.getElementById(""daytodaycontainer"");
        var monthString = document.getElementById(""fromDate"").value;
        if (window.downloadReport) {
            downloadReport(daytodaycontainer, monthString);
        }
    }

    function setupDayToDay() {
        var element = document.getElementById(""daytodaycontainer"");
        var activityType = document.getElementById(""ActivityType"").value;
        var reportInterval = document.getElementById(""ReportInterval"").value;
        var fromDate = document.getElementById(""fromDate"").value;
        var toDate = document.getElementById(""toDate"").value;
        var baseUrl = """);
            Write(Url.Action("GetOverview", "Student", new { User = ViewBag.User.Username }));
            WriteLiteral("\" + \"&activityType=\" + activityType + \"&reportInterval=\" + reportInterval\r\n            + \"&fromDate=\" + fromDate + \"&toDate=\" + toDate + \"&SLI_ID=");
#nullable restore
#line 88 "C:\Users\User\source\Modified\webV10\Guardian\GuardianWebCore\Views\Student\Index.cshtml"
                                                                        Write(ViewBag.SLI_ID);

#line default
#line hidden
#nullable disable
            WriteLiteral("\" + \"&showingOptions=");
#nullable restore
#line 88 "C:\Users\User\source\Modified\webV10\Guardian\GuardianWebCore\Views\Student\Index.cshtml"
                                                                                                 Write(ViewBag.showingOptions);

#line default
#line hidden
#nullable disable
            WriteLiteral("\";\r\n        var StudentUrl = \'");
            Write(Url.Action("Index", "Student"));
            WriteLiteral(@"?SLI_ID={SLI_ID}' + ""&activityType="" + activityType + ""&reportInterval="" + reportInterval
            + ""&fromDate="" + fromDate + ""&toDate="" + toDate;
        if (window.dayToDayReport) {
            window.dayToDayReport(element, baseUrl, StudentUrl);
        }
    }

    $(document).ready(function () {
        document.getElementById(""fromDate"").value = """);
#nullable restore
#line 96 "C:\Users\User\source\Modified\webV10\Guardian\GuardianWebCore\Views\Student\Index.cshtml"
                                                 Write(((DateTime)ViewBag.IntervalFromDate).ToString("dd-MM-yyyy"));

#line default
#line hidden
#nullable disable
            WriteLiteral("\";\r\n        document.getElementById(\"toDate\").value = \"");
#nullable restore
#line 97 "C:\Users\User\source\Modified\webV10\Guardian\GuardianWebCore\Views\Student\Index.cshtml"
                                               Write(((DateTime)ViewBag.IntervalToDate).ToString("dd-MM-yyyy"));

#line default
#line hidden
#nullable disable
            WriteLiteral(@""";
        setTimeout(barChart, 500);
        setTimeout(pieChart, 500);
        setTimeout(setupDayToDay, 500);

        $(""#startTime"").on(""change"", function (e) {
            document.getElementById(""ReportInterval"").value = ""10"";
        });
        $(""#endTime"").on(""change"", function (e) {
            document.getElementById(""ReportInterval"").value = ""10"";
        });
    });
");
        }
        #pragma warning restore 1998
    }
}
#pragma warning restore 1591
