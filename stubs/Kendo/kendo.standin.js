/*
 * Stand-in for the browser side of Kendo UI (not served here): the widgets the stand-in tag helpers
 * render as plain elements get what the web program's scripts use of them. A date picker
 * (input[data-role=datepicker]) answers $(input).data("kendoDatePicker").value() with the date of its
 * text; a scheduler (div[data-role=scheduler]) reads its events from its data source
 * (data-source-read-url, posted as Kendo's aspnetmvc-ajax transport does) and lists a week of them,
 * with buttons for the week before and after. kendo.culture keeps the culture the page names.
 */
(function () {
    window.kendo = window.kendo || { standIn: true };

    // kendo.culture(name): the culture the page names for its date widgets; kendo.culture(): that culture.
    var culture = { name: "en-US" };
    kendo.culture = function (name) {
        if (name) culture = { name: name };
        return culture;
    };

    function pad(n) { return (n < 10 ? "0" : "") + n; }
    function dateText(d) { return pad(d.getDate()) + "-" + pad(d.getMonth() + 1) + "-" + d.getFullYear(); }
    function timeText(d) { return pad(d.getHours()) + ":" + pad(d.getMinutes()); }

    // The date of a picker's text: day, month and year in the order of its format (without one:
    // as the browser reads it, else day-month-year).
    function parseDate(value, format) {
        var parsed = new Date(value);
        if (!format && !isNaN(parsed)) return parsed;
        var parts = (value || "").match(/\d+/g);
        if (!parts || parts.length < 3) return null;
        var order = (format || "dd-MM-yyyy").replace(/[^dMy]+/g, " ").trim().split(" ");
        var d = {};
        order.forEach(function (token, i) { d[token.charAt(0)] = parseInt(parts[i], 10); });
        return new Date(d.y, d.M - 1, d.d);
    }

    function scheduler(element) {
        var $el = $(element), start = new Date($el.data("date") || Date.now()), events = [];
        start.setHours(0, 0, 0, 0);
        start.setDate(start.getDate() - (start.getDay() + 6) % 7);
        function draw() {
            var end = new Date(start.getTime() + 7 * 86400000);
            var html = "<div class='scheduler-nav'><button type='button' data-step='-7'>&lt;</button> Uge fra " + dateText(start)
                + " <button type='button' data-step='7'>&gt;</button></div><table class='table table-condensed'>";
            var week = events.filter(function (e) { return e.start >= start && e.start < end; });
            week.forEach(function (e) {
                html += "<tr><td>" + dateText(e.start) + "</td><td>" + timeText(e.start) + " - " + timeText(e.end) + "</td><td>"
                    + $("<div>").text(e.title || "").html() + "</td><td>" + (e.description || "") + "</td></tr>";
            });
            $el.html(html + (week.length ? "" : "<tr><td>Ingen skemabrikker i ugen</td></tr>") + "</table>");
        }
        $el.on("click", "button[data-step]", function () {
            start = new Date(start.getTime() + parseInt($(this).data("step"), 10) * 86400000);
            draw();
        });
        $.post($el.data("source-read-url")).done(function (result) {
            events = (result.Data || []).map(function (e) {
                return { start: new Date(e.Start), end: new Date(e.End), title: e.Title, description: e.Description };
            }).sort(function (a, b) { return a.start - b.start; });
            draw();
        });
        draw();
    }

    $(function () {
        $("input[data-role=datepicker]").each(function () {
            var input = this;
            $(input).data("kendoDatePicker", { value: function () { return parseDate(input.value, $(input).data("format")); } });
        });
        $("[data-role=scheduler]").each(function () { scheduler(this); });
    });
})();
