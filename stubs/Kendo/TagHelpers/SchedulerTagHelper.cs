// Stand-in for the Kendo UI server library (not served here): <kendo-scheduler> and its settings
// elements. The settings elements write nothing themselves; they hand their values to the scheduler,
// which renders one container element with them (data source URL, schema fields, views) as data- attributes.
using System.Globalization;
using System.Text.Json;
using Microsoft.AspNetCore.Razor.TagHelpers;

namespace Kendo.Mvc.TagHelpers
{
    /// <summary>What the settings elements inside a scheduler collect.</summary>
    internal sealed class SchedulerSettings
    {
        public string DataSourceType;
        public string ReadUrl;
        public string ModelId;
        public readonly Dictionary<string, Dictionary<string, object>> Fields = new();
        public readonly List<string> SearchFields = new();
        public readonly List<Dictionary<string, object>> Views = new();
    }

    [HtmlTargetElement("kendo-scheduler")]
    public class SchedulerTagHelper : TagHelper
    {
        public string Name { get; set; }

        public DateTime? Date { get; set; }

        /// <summary>Only the time of day counts: the first hour shown.</summary>
        public DateTime? StartTime { get; set; }

        public double? Height { get; set; }

        public bool? Selectable { get; set; }

        public bool? ShowWorkHours { get; set; }

        public string Timezone { get; set; }

        public string EventTemplate { get; set; }

        public override async Task ProcessAsync(TagHelperContext context, TagHelperOutput output)
        {
            var settings = new SchedulerSettings();
            context.Items[typeof(SchedulerSettings)] = settings;
            await output.GetChildContentAsync();

            // This stub renders only the container div with data- attributes built from its own
            // properties and the collected settings. Kendo's scheduler tag helper also writes an
            // initialization script that creates the widget from these options.
            output.TagName = "div";
            output.TagMode = TagMode.StartTagAndEndTag;
            output.Content.Clear();
            output.Attributes.SetAttribute("id", Name);
            output.Attributes.SetAttribute("data-role", "scheduler");
            DatePickerTagHelper.SetIfGiven(output, "data-date", Date?.ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture));
            DatePickerTagHelper.SetIfGiven(output, "data-start-time", StartTime?.ToString("HH:mm", CultureInfo.InvariantCulture));
            if (Height != null)
            {
                output.Attributes.SetAttribute("data-height", Height.Value.ToString(CultureInfo.InvariantCulture));
                output.Attributes.SetAttribute("style", "height:" + Height.Value.ToString(CultureInfo.InvariantCulture) + "px");
            }
            DatePickerTagHelper.SetIfGiven(output, "data-selectable", Selectable?.ToString().ToLowerInvariant());
            DatePickerTagHelper.SetIfGiven(output, "data-show-work-hours", ShowWorkHours?.ToString().ToLowerInvariant());
            DatePickerTagHelper.SetIfGiven(output, "data-timezone", Timezone);
            DatePickerTagHelper.SetIfGiven(output, "data-event-template", EventTemplate);
            DatePickerTagHelper.SetIfGiven(output, "data-source-type", settings.DataSourceType);
            DatePickerTagHelper.SetIfGiven(output, "data-source-read-url", settings.ReadUrl);
            DatePickerTagHelper.SetIfGiven(output, "data-schema-model-id", settings.ModelId);
            if (settings.Fields.Count > 0)
            {
                output.Attributes.SetAttribute("data-schema-fields", JsonSerializer.Serialize(settings.Fields));
            }
            if (settings.SearchFields.Count > 0)
            {
                output.Attributes.SetAttribute("data-search-fields", string.Join(",", settings.SearchFields));
            }
            if (settings.Views.Count > 0)
            {
                output.Attributes.SetAttribute("data-views", JsonSerializer.Serialize(settings.Views));
            }
        }
    }

    /// <summary>A settings element inside a scheduler: hands its values on, renders its own children, writes nothing.</summary>
    public abstract class SchedulerSettingsTagHelper : TagHelper
    {
        internal virtual void Apply(SchedulerSettings settings)
        {
        }

        public override async Task ProcessAsync(TagHelperContext context, TagHelperOutput output)
        {
            if (context.Items.TryGetValue(typeof(SchedulerSettings), out object found))
            {
                Apply((SchedulerSettings)found);
            }
            await output.GetChildContentAsync();
            output.SuppressOutput();
        }
    }

    public class SchedulerViewsTagHelper : SchedulerSettingsTagHelper
    {
    }

    public class SchedulerViewTagHelper : SchedulerSettingsTagHelper
    {
        /// <summary>day, week, workWeek, month, agenda …</summary>
        public string Type { get; set; }

        public bool? Selected { get; set; }

        internal override void Apply(SchedulerSettings settings)
        {
            var view = new Dictionary<string, object> { ["type"] = Type };
            if (Selected != null)
            {
                view["selected"] = Selected.Value;
            }
            settings.Views.Add(view);
        }
    }

    public class SchedulerDataSourceTagHelper : SchedulerSettingsTagHelper
    {
        public string Type { get; set; }

        internal override void Apply(SchedulerSettings settings)
        {
            settings.DataSourceType = Type;
        }
    }

    public class DataSourceTransportSettingsTagHelper : SchedulerSettingsTagHelper
    {
    }

    public class DatasourceTransportReadSettingsTagHelper : SchedulerSettingsTagHelper
    {
        public string Url { get; set; }

        internal override void Apply(SchedulerSettings settings)
        {
            settings.ReadUrl = Url;
        }
    }

    public class SchedulerDataSourceSchemaSettingsTagHelper : SchedulerSettingsTagHelper
    {
    }

    public class SchedulerDataSourceSchemaModelSettingsTagHelper : SchedulerSettingsTagHelper
    {
        /// <summary>Name of the field that identifies an event.</summary>
        public string Id { get; set; }

        internal override void Apply(SchedulerSettings settings)
        {
            settings.ModelId = Id;
        }
    }

    [HtmlTargetElement("fields")]
    public class DataSourceSchemaModelFieldsTagHelper : SchedulerSettingsTagHelper
    {
    }

    [HtmlTargetElement("field", ParentTag = "fields")]
    public class DataSourceSchemaModelFieldTaghelper : SchedulerSettingsTagHelper
    {
        /// <summary>Name of the field on the client.</summary>
        public string Name { get; set; }

        /// <summary>Name of the member in the data the server sends.</summary>
        public string From { get; set; }

        /// <summary>string, number, boolean or date.</summary>
        public string Type { get; set; }

        public object DefaultValue { get; set; }

        internal override void Apply(SchedulerSettings settings)
        {
            settings.Fields[Name] = new Dictionary<string, object> { ["from"] = From, ["type"] = Type, ["defaultValue"] = DefaultValue };
        }
    }

    [HtmlTargetElement("field", ParentTag = "fields")]
    public class GridSearchSettingsFieldTagHelper : SchedulerSettingsTagHelper
    {
        /// <summary>Name of a field that searching looks in.</summary>
        public string Name { get; set; }

        internal override void Apply(SchedulerSettings settings)
        {
            settings.SearchFields.Add(Name);
        }
    }

    // Settings elements that the student page declares fields for but writes no element of.
    public class SchedulerPdfSettingsTagHelper : SchedulerSettingsTagHelper
    {
    }

    public class SchedulerToolbarsTagHelper : SchedulerSettingsTagHelper
    {
    }

    public class SchedulerToolbarCustomToolTagHelperCollection : SchedulerSettingsTagHelper
    {
    }

    public class SchedulerToolbarCustomToolTagHelper : SchedulerSettingsTagHelper
    {
    }

    public class SchedulerMessagesSettingsTagHelper : SchedulerSettingsTagHelper
    {
    }

    public class PivotDataSourceTransportReadSettingsTagHelper : SchedulerSettingsTagHelper
    {
    }

    public class SchedulerEditableSettingsTagHelper : SchedulerSettingsTagHelper
    {
    }
}
