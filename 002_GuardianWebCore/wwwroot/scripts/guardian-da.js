/*
 * The student page's and the day-to-day page's drawing functions: the absence charts (drawn by
 * chart.js), the day-to-day report with its print and download, and the reload on new settings.
 * The libraries the pages' markup and scripts use are loaded here when the layout has not: bootstrap
 * (its dialogs), the browser side of Kendo (its stand-in from stubs/Kendo) and chart.js, from ~/lib.
 */
(function () {
    var base = document.currentScript ? document.currentScript.src.replace(/scripts\/guardian-da\.js.*$/, "") : "/";
    [["bootstrap/js/bootstrap.min.js", $.fn.modal], ["kendo/kendo.standin.js", window.kendo], ["chart.js/chart.umd.min.js", window.Chart]].forEach(function (lib) {
        if (!lib[1]) document.write('<script src="' + base + 'lib/' + lib[0] + '"><\/script>');
    });

    function pad(n) { return (n < 10 ? "0" : "") + n; }
    function dateText(d) { return pad(d.getDate()) + "-" + pad(d.getMonth() + 1) + "-" + d.getFullYear(); }
    function text(s) { return $("<div>").text(s == null ? "" : s).html(); }
    function getJson(url) { return $.ajax({ url: url, dataType: "json", cache: false }); }

    // The absence buckets in the order the charts show them.
    function series(data) {
        var c = data.absenceColors || {}, l = data.labels || {}, s = data.showLabels || {};
        return [
            { key: "Present", label: l.PresentLabel, color: c.AttendedColor, show: true },
            { key: "Late", label: l.LateLabel, color: c.TooLateColor, show: s.AbsenceShowLate !== false },
            { key: "Legal", label: l.LegalLabel, color: c.ApprovedAbsenceColor, show: s.AbsenceShowLegal !== false },
            { key: "Illegal", label: l.IllegalLabel, color: c.IllegalAbsenceColor, show: s.AbsenceShowIllegal !== false }
        ].filter(function (x) { return x.show; });
    }

    function canvasIn(element) {
        if (element.chart) element.chart.destroy();
        $(element).empty();
        var canvas = document.createElement("canvas");
        element.appendChild(canvas);
        return canvas;
    }

    // Bar chart: one bar per week, the lesson minutes stacked by status.
    window.renderBarchart = function (element, url) {
        getJson(url).done(function (data) {
            var weeks = data.barChartResult || [];
            element.chart = new Chart(canvasIn(element), {
                type: "bar",
                data: {
                    labels: weeks.map(function (w) { return "Uge " + w.Week; }),
                    datasets: series(data).map(function (s) {
                        return { label: s.label, backgroundColor: s.color, data: weeks.map(function (w) { return w[s.key]; }) };
                    })
                },
                options: { scales: { x: { stacked: true }, y: { stacked: true, title: { display: true, text: "Minutter" } } } }
            });
        });
    };

    // Pie chart: the period's lesson minutes by status.
    window.renderPieChart = function (element, url) {
        getJson(url).done(function (data) {
            var pie = data.pieChartData;
            if (!pie || !pie.Total) {
                if (element.chart) element.chart.destroy();
                $(element).text("Ingen lektioner i perioden");
                return;
            }
            var s = series(data);
            element.chart = new Chart(canvasIn(element), {
                type: "pie",
                data: {
                    labels: s.map(function (x) { return x.label; }),
                    datasets: [{ backgroundColor: s.map(function (x) { return x.color; }), data: s.map(function (x) { return pie[x.key]; }) }]
                }
            });
        });
    };

    // Day-to-day report: per student, the days with lessons, minutes and the reasons given.
    window.dayToDayReport = function (element, url, studentUrl) {
        $(element).text("indlæser...");
        getJson(url).done(function (students) {
            var html = "";
            (students || []).forEach(function (student) {
                var id = student.Info.SLI_ID, total = 0, absent = 0, rows = "";
                (student.Days || []).forEach(function (day) {
                    total += day.AvailableMinutes;
                    absent += day.AbsenceMinutes;
                    rows += "<tr><td>" + dateText(new Date(day.Date)) + "</td><td>" + day.AvailableMinutes + "</td><td>" + day.AbsenceMinutes + "</td><td>"
                        + [day.StudentReasons, day.AdminReasons, day.TeacherReasons].map(function (r) { return text((r || []).join(", ")); }).join("</td><td>") + "</td></tr>";
                });
                html += "<h4><a href='" + text(studentUrl.replace("{SLI_ID}", id)) + "'>" + text(student.Info.Name || id) + "</a></h4>"
                    + "<table class='table table-condensed daytoday'><thead><tr><th>Dato</th><th>Skemalagt (min.)</th><th>Fravær (min.)</th>"
                    + "<th>Elevens årsag</th><th>Kontorets note</th><th>Lærerens note</th></tr></thead><tbody>" + rows
                    + "<tr><th>Total</th><th>" + total + "</th><th>" + absent + " (" + (total ? Math.round(absent * 1000 / total) / 10 : 0) + "%)</th><th></th><th></th><th></th></tr></tbody></table>";
            });
            $(element).html(html || "Ingen elever");
        }).fail(function () { $(element).text("Rapporten kunne ikke hentes"); });
    };

    window.printReport = function (element) {
        var w = window.open("", "_blank");
        w.document.write("<html><head><link rel='stylesheet' href='" + base + "css/guardian.css' /></head><body>" + element.innerHTML + "</body></html>");
        w.document.close();
        w.focus();
        setTimeout(function () { w.print(); w.close(); }, 100);
    };

    // Downloads the report's tables as a CSV file (semicolon separated).
    window.downloadReport = function (element, name) {
        var lines = [];
        $(element).find("h4, tr").each(function () {
            var cells = $(this).is("h4") ? [$(this).text()] : $(this).children().map(function () { return $(this).text(); }).get();
            lines.push(cells.map(function (c) { return '"' + c.replace(/"/g, '""') + '"'; }).join(";"));
        });
        var link = document.createElement("a");
        link.href = URL.createObjectURL(new Blob(["\ufeff" + lines.join("\r\n")], { type: "text/csv" }));
        link.download = "dag-for-dag-" + (name || "rapport") + ".csv";
        document.body.appendChild(link);
        link.click();
        link.remove();
    };

    // Reloads the student page with the chosen activity type and report interval.
    window.select = function (id, activityType) {
        var interval = $("#ReportInterval").val();
        var query = { SLI_ID: id, activityType: activityType, reportInterval: interval };
        if (interval === "0") {
            query.fromDate = $("#fromDate").val();
            query.toDate = $("#toDate").val();
        }
        location.href = location.pathname + "?" + $.param(query);
    };
})();
