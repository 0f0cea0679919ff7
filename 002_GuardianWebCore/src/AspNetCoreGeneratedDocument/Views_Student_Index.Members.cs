/*
 * The part of the student page that none of its other files declares: the attribute values its tag
 * helpers read, the tag helper runner, the injected Url and Html helpers, the ContentScope whose
 * callbacks give the tag helpers and the Scripts section their content, and the members of the
 * nested SchemaModelFieldsWriter class. The scheduler's content is its data source: it reads Student/Read for this
 * student, and its schema fields are the ones Views_Student_Index.SchemaFields.cs writes. The assembly
 * attributes let MVC find the three compiled pages by their view paths.
 */
#pragma warning disable 1591

[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_Student_Index), @"mvc.1.0.view", @"/Views/Student/Index.cshtml")]
[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_DayToDayOverview_Index), @"mvc.1.0.view", @"/Views/DayToDayOverview/Index.cshtml")]
[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_Reports_Index), @"mvc.1.0.view", @"/Views/Reports/Index.cshtml")]

namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Html;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Razor.Internal;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Razor.Runtime.TagHelpers;
    using Microsoft.AspNetCore.Razor.TagHelpers;
    using GuardianWebCore.ViewModels;

    internal sealed partial class Views_Student_Index
    {
        // Date pickers: the page's script reads them by these names (fromDate, toDate, startTime, endTime).
        private static readonly TagHelperAttribute __tagHelperAttribute_0 = new TagHelperAttribute("name", "fromDate", HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// Two-digit day, two-digit month and four-digit year separated by dashes. The picker
        /// displays and parses values in this form, so script reading the input's text gets this
        /// form back too.
        /// </summary>
        private static readonly TagHelperAttribute __tagHelperAttribute_1 = new TagHelperAttribute("format", "dd-MM-yyyy", HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// Bootstrap reads data-bs-title as the tooltip text for the from-date picker. The value is
        /// an HtmlString, so it is written without encoding.
        /// </summary>
        private static readonly TagHelperAttribute __tagHelperAttribute_2 = new TagHelperAttribute("data-bs-title", new HtmlString("Fra dato"), HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly TagHelperAttribute __tagHelperAttribute_3 = new TagHelperAttribute("name", "toDate", HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// Tooltip text for the to-date picker, also written unencoded because it is an HtmlString.
        /// </summary>
        private static readonly TagHelperAttribute __tagHelperAttribute_4 = new TagHelperAttribute("data-bs-title", new HtmlString("Til dato"), HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly TagHelperAttribute __tagHelperAttribute_5 = new TagHelperAttribute("name", "startTime", HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly TagHelperAttribute __tagHelperAttribute_6 = new TagHelperAttribute("name", "endTime", HtmlAttributeValueStyle.DoubleQuotes);

        // Scheduler schema fields (name on the client, member of GuardianWebCore.Models.Scheduler.TimetableItemWrapper, type).
        private static readonly TagHelperAttribute __tagHelperAttribute_20 = new TagHelperAttribute("name", "id", HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// Each "from" value is the server-side member the client field reads. Here the client
        /// field id takes the Id member.
        /// </summary>
        private static readonly TagHelperAttribute __tagHelperAttribute_21 = new TagHelperAttribute("from", "Id", HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// The id field is typed string, so ids arrive as text and are compared as text in the
        /// browser.
        /// </summary>
        private static readonly TagHelperAttribute __tagHelperAttribute_22 = new TagHelperAttribute("type", "string", HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly TagHelperAttribute __tagHelperAttribute_23 = new TagHelperAttribute("name", "title", HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly TagHelperAttribute __tagHelperAttribute_24 = new TagHelperAttribute("from", "Title", HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly TagHelperAttribute __tagHelperAttribute_25 = new TagHelperAttribute("name", "description", HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly TagHelperAttribute __tagHelperAttribute_26 = new TagHelperAttribute("from", "Description", HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// isAllDay maps to IsAllDay with the boolean type declared in the next field.
        /// </summary>
        private static readonly TagHelperAttribute __tagHelperAttribute_27 = new TagHelperAttribute("name", "isAllDay", HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly TagHelperAttribute __tagHelperAttribute_28 = new TagHelperAttribute("from", "IsAllDay", HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly TagHelperAttribute __tagHelperAttribute_29 = new TagHelperAttribute("type", "boolean", HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// start and end are both typed "date", so the data source parses them into JavaScript
        /// dates before the scheduler places the events on the grid.
        /// </summary>
        private static readonly TagHelperAttribute __tagHelperAttribute_30 = new TagHelperAttribute("name", "start", HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly TagHelperAttribute __tagHelperAttribute_31 = new TagHelperAttribute("from", "Start", HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly TagHelperAttribute __tagHelperAttribute_32 = new TagHelperAttribute("type", "date", HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly TagHelperAttribute __tagHelperAttribute_33 = new TagHelperAttribute("name", "end", HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly TagHelperAttribute __tagHelperAttribute_34 = new TagHelperAttribute("from", "End", HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly TagHelperAttribute __tagHelperAttribute_35 = new TagHelperAttribute("name", "startTimezone", HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly TagHelperAttribute __tagHelperAttribute_36 = new TagHelperAttribute("from", "StartTimezone", HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly TagHelperAttribute __tagHelperAttribute_37 = new TagHelperAttribute("name", "endTimezone", HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly TagHelperAttribute __tagHelperAttribute_38 = new TagHelperAttribute("from", "EndTimezone", HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly TagHelperAttribute __tagHelperAttribute_39 = new TagHelperAttribute("name", "body", HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly TagHelperAttribute __tagHelperAttribute_40 = new TagHelperAttribute("from", "Body", HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly TagHelperAttribute __tagHelperAttribute_41 = new TagHelperAttribute("name", "recurrenceId", HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// The client's recurrenceId reads RecurrenceID; only the casing of the member name
        /// differs, and the "from" mapping bridges it.
        /// </summary>
        private static readonly TagHelperAttribute __tagHelperAttribute_42 = new TagHelperAttribute("from", "RecurrenceID", HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// The numeric type for recurrenceId means the data source parses that field as a number
        /// rather than text.
        /// </summary>
        private static readonly TagHelperAttribute __tagHelperAttribute_43 = new TagHelperAttribute("type", "number", HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly TagHelperAttribute __tagHelperAttribute_44 = new TagHelperAttribute("name", "recurrenceRule", HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly TagHelperAttribute __tagHelperAttribute_45 = new TagHelperAttribute("from", "RecurrenceRule", HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly TagHelperAttribute __tagHelperAttribute_46 = new TagHelperAttribute("name", "recurrenceException", HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly TagHelperAttribute __tagHelperAttribute_47 = new TagHelperAttribute("from", "RecurrenceException", HtmlAttributeValueStyle.DoubleQuotes);

        // Scheduler and its tooltip (same name), the tooltip's template script and the page script.
        private static readonly TagHelperAttribute __tagHelperAttribute_53 = new TagHelperAttribute("name", "scheduler", HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// Event times are shown converted to this IANA zone, whatever the zone of the viewer's
        /// browser.
        /// </summary>
        private static readonly TagHelperAttribute __tagHelperAttribute_54 = new TagHelperAttribute("timezone", "Europe/Copenhagen", HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// Kendo template syntax: "#: title #" writes each event's title field HTML-encoded inside
        /// the event box.
        /// </summary>
        private static readonly TagHelperAttribute __tagHelperAttribute_55 = new TagHelperAttribute("event-template", "#: title #", HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// The tooltip opens only over elements with class k-event, i.e. the rendered events, not
        /// over empty time slots.
        /// </summary>
        private static readonly TagHelperAttribute __tagHelperAttribute_56 = new TagHelperAttribute("filter", ".k-event", HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly TagHelperAttribute __tagHelperAttribute_57 = new TagHelperAttribute("position", "top", HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// Points the tooltip at the script element whose id is "template" (next attribute), so the
        /// two values must stay equal.
        /// </summary>
        private static readonly TagHelperAttribute __tagHelperAttribute_58 = new TagHelperAttribute("content-template-id", "template", HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly TagHelperAttribute __tagHelperAttribute_59 = new TagHelperAttribute("id", new HtmlString("template"), HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// Browsers do not execute a script of this type, which leaves its text for Kendo to read
        /// as a template.
        /// </summary>
        private static readonly TagHelperAttribute __tagHelperAttribute_60 = new TagHelperAttribute("type", "text/x-kendo-template", HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly TagHelperAttribute __tagHelperAttribute_61 = new TagHelperAttribute("type", "text/javascript", HtmlAttributeValueStyle.DoubleQuotes);

        /// <summary>
        /// Runs the tag helpers added to an execution context, in the order they were added.
        /// </summary>
        private TagHelperRunner __tagHelperRunner = new TagHelperRunner();

        /// <summary>
        /// Set by the view activator before the page executes, hence the private setter.
        /// WriteScheduleContentAsync uses it to build the read address.
        /// </summary>
        [RazorInject]
        public IUrlHelper Url { get; private set; }

        /// <summary>
        /// Typed to StudentViewModel so that PartialAsync in the Scripts section can pass Model
        /// straight through.
        /// </summary>
        [RazorInject]
        public IHtmlHelper<StudentViewModel> Html { get; private set; }

        /// <summary>
        /// Runs one element's tag helpers the way every generated element does (Begin, run, fill the
        /// content from childContent when untouched, write, End).
        /// </summary>
        private async Task WriteTagHelperElementAsync(string tagName, string uniqueId, Func<Task> childContent, params ITagHelper[] tagHelpers)
        {
            // Begin pushes a new context onto the scope manager's stack and stores it in the
            // shared field. A nested call made from childContent overwrites that field, which is
            // why End must run after Write to restore the outer element's context.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin(tagName, TagMode.StartTagAndEndTag, uniqueId, childContent);
            // Helpers run in the order passed, so one element can carry several helpers.
            foreach (ITagHelper tagHelper in tagHelpers)
            {
                __tagHelperExecutionContext.Add(tagHelper);
            }
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            // If a helper has already set the content, childContent is skipped. Otherwise
            // SetOutputContentAsync runs it and uses what it writes as the element's content.
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            // End pops this element and returns the enclosing context, or null at the top level.
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
        }

        /// <summary>The scheduler's settings: day, week and month views, and its data source.</summary>
        private async Task WriteScheduleContentAsync()
        {
            // The three view elements are written inside this views element's content callback, so
            // they nest under it in the output.
            await WriteTagHelperElementAsync("views", "student-scheduler-views", async () =>
            {
                // Fixed order: day, then week, then month. Only "week" gets Selected true; for
                // example the "day" pass sets Selected to false.
                foreach (string viewType in new[] { "day", "week", "month" })
                {
                    // A fresh helper is created on each pass. Reusing the same field is safe
                    // because each helper is fully written before the next is created.
                    __Kendo_Mvc_TagHelpers_SchedulerViewTagHelper = CreateTagHelper<global::Kendo.Mvc.TagHelpers.SchedulerViewTagHelper>();
                    __Kendo_Mvc_TagHelpers_SchedulerViewTagHelper.Type = viewType;
                    __Kendo_Mvc_TagHelpers_SchedulerViewTagHelper.Selected = viewType == "week";
                    await WriteTagHelperElementAsync("view", "student-scheduler-view-" + viewType, () => Task.CompletedTask, __Kendo_Mvc_TagHelpers_SchedulerViewTagHelper);
                }
            }, __Kendo_Mvc_TagHelpers_SchedulerViewsTagHelper = CreateTagHelper<global::Kendo.Mvc.TagHelpers.SchedulerViewsTagHelper>());

            __Kendo_Mvc_TagHelpers_SchedulerDataSourceTagHelper = CreateTagHelper<global::Kendo.Mvc.TagHelpers.SchedulerDataSourceTagHelper>();
            // The aspnetmvc-ajax type makes the data source send and read requests in the shape
            // the Kendo ASP.NET MVC server extensions expect.
            __Kendo_Mvc_TagHelpers_SchedulerDataSourceTagHelper.Type = "aspnetmvc-ajax";
            await WriteTagHelperElementAsync("scheduler-datasource", "student-scheduler-datasource", async () =>
            {
                await WriteTagHelperElementAsync("transport", "student-scheduler-transport", async () =>
                {
                    __Kendo_Mvc_TagHelpers_DatasourceTransportReadSettingsTagHelper = CreateTagHelper<global::Kendo.Mvc.TagHelpers.DatasourceTransportReadSettingsTagHelper>();
                    // With conventional routing, an SLI_ID of 42 and an activityType of "X" give a
                    // URL like /Student/Read?SLI_ID=42&activityType=X. A null activity type is
                    // left out of the query string. A null Model.Student throws here while the
                    // page renders.
                    __Kendo_Mvc_TagHelpers_DatasourceTransportReadSettingsTagHelper.Url = Url.Action("Read", "Student", new { SLI_ID = Model.Student.SLI_ID, activityType = (string)ViewBag.SelectedActivityType });
                    await WriteTagHelperElementAsync("read", "student-scheduler-read", () => Task.CompletedTask, __Kendo_Mvc_TagHelpers_DatasourceTransportReadSettingsTagHelper);
                }, __Kendo_Mvc_TagHelpers_DataSourceTransportSettingsTagHelper = CreateTagHelper<global::Kendo.Mvc.TagHelpers.DataSourceTransportSettingsTagHelper>());

                await WriteTagHelperElementAsync("schema", "student-scheduler-schema", async () =>
                {
                    __Kendo_Mvc_TagHelpers_SchedulerDataSourceSchemaModelSettingsTagHelper = CreateTagHelper<global::Kendo.Mvc.TagHelpers.SchedulerDataSourceSchemaModelSettingsTagHelper>();
                    // Must equal the client field name "id" declared in __tagHelperAttribute_20,
                    // or the scheduler cannot identify its events.
                    __Kendo_Mvc_TagHelpers_SchedulerDataSourceSchemaModelSettingsTagHelper.Id = "id";
                    // A new writer is made for each render, bound to this page, and it supplies
                    // the field list as the model element's content.
                    await WriteTagHelperElementAsync("scheduler-model", "student-scheduler-model", () => new SchemaModelFieldsWriter(this).RenderSchemaModelFieldsAsync(), __Kendo_Mvc_TagHelpers_SchedulerDataSourceSchemaModelSettingsTagHelper);
                }, __Kendo_Mvc_TagHelpers_SchedulerDataSourceSchemaSettingsTagHelper = CreateTagHelper<global::Kendo.Mvc.TagHelpers.SchedulerDataSourceSchemaSettingsTagHelper>());
            }, __Kendo_Mvc_TagHelpers_SchedulerDataSourceTagHelper);
        }

        /// <summary>Writes the scheduler model's fields element, whose content is the field list.</summary>
        private sealed partial class SchemaModelFieldsWriter
        {
            /// <summary>
            /// The page whose writing methods this class calls; it is fixed at construction.
            /// </summary>
            private readonly Views_Student_Index page;
            private Func<Task> fieldsChildContent;

            internal SchemaModelFieldsWriter(Views_Student_Index page)
            {
                this.page = page;
            }

            /// <summary>
            /// Forwards to the page, so the field list is written through the page's own output.
            /// </summary>
            private Task RenderFieldsChildContentAsync()
            {
                return page.WriteSchemaModelFieldsAsync();
            }
        }

        /// <summary>The content of the page's tag helper elements and of its Scripts section.</summary>
        private sealed class ContentScope
        {
            /// <summary>
            /// The page that receives every callback's output; it must be set before any of these
            /// callbacks runs.
            /// </summary>
            public Views_Student_Index Page;
            /// <summary>
            /// Passed unchanged to the page script writer. It is read only when the second script's
            /// content is written.
            /// </summary>
            public string Culture;

            // The date pickers have no content of their own.
            public Task FromDateContentAsync() => Task.CompletedTask;

            public Task ToDateContentAsync() => Task.CompletedTask;

            public Task StartDateContentAsync() => Task.CompletedTask;

            public Task EndDateContentAsync() => Task.CompletedTask;

            /// <summary>
            /// The scheduler's views and data source are written as its child content through this
            /// callback.
            /// </summary>
            public Task ScheduleContentAsync() => Page.WriteScheduleContentAsync();

            /// <summary>The tooltip's template: the text of the event pointed at.</summary>
            public Task FirstScriptContentAsync()
            {
                // Written unencoded. Inside the tooltip, target is the hovered event element and
                // text() is its visible text, so the tooltip repeats the title that the event
                // template shows.
                Page.WriteLiteral("\r\n    <div>#: target.text() #</div>\r\n");
                return Task.CompletedTask;
            }

            /// <summary>
            /// Hands Culture to the page script, so Culture must be set before this callback runs.
            /// </summary>
            public Task SecondScriptContentAsync() => Page.WriteStudentScriptAsync(Culture);

            /// <summary>
            /// Index.cshtml beside this file: the page's chart, report-interval and day-to-day script,
            /// run after the layout has loaded the script libraries.
            /// </summary>
            public async Task ScriptsSectionAsync()
            {
                // The partial is rendered with the same model, awaited, and its HTML is then
                // written at the position of the Scripts section.
                Page.Write(await Page.Html.PartialAsync("/src/AspNetCoreGeneratedDocument/Index.cshtml", Page.Model));
            }
        }
    }
}
#pragma warning restore 1591
