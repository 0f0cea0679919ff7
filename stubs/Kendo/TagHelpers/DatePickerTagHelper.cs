// Stand-in for the Kendo UI server library (not served here): <kendo-datepicker> renders a plain
// text input carrying the picker's name, formatted value and settings.
using System.Globalization;
using Kendo.Mvc.UI;
using Microsoft.AspNetCore.Razor.TagHelpers;

namespace Kendo.Mvc.TagHelpers
{
    [HtmlTargetElement("kendo-datepicker")]
    public class DatePickerTagHelper : TagHelper
    {
        public string Name { get; set; }

        public string Culture { get; set; }

        public CalendarView? Start { get; set; }

        public CalendarView? Depth { get; set; }

        /// <summary>Display format, e.g. "dd-MM-yyyy"; "/" stays a slash.</summary>
        public string Format { get; set; }

        public DateTime? Min { get; set; }

        public DateTime? Max { get; set; }

        public DateTime? Value { get; set; }

        public bool? WeekNumber { get; set; }

        public override void Process(TagHelperContext context, TagHelperOutput output)
        {
            CultureInfo culture = string.IsNullOrEmpty(Culture) ? CultureInfo.CurrentCulture : CultureInfo.GetCultureInfo(Culture);
            string format = string.IsNullOrEmpty(Format) ? "d" : Format.Replace("/", "\\/");

            // This stub renders only the input with data- attributes. Kendo's tag helper also
            // writes a script after the input that initializes the date picker widget with these
            // settings.
            output.TagName = "input";
            output.TagMode = TagMode.StartTagOnly;
            output.Content.Clear();
            output.Attributes.SetAttribute("type", "text");
            output.Attributes.SetAttribute("id", Name);
            output.Attributes.SetAttribute("name", Name);
            output.Attributes.SetAttribute("value", Value?.ToString(format, culture) ?? "");
            output.Attributes.SetAttribute("data-role", "datepicker");
            SetIfGiven(output, "data-format", Format);
            SetIfGiven(output, "data-culture", Culture);
            SetIfGiven(output, "data-start", Start?.ToString().ToLowerInvariant());
            SetIfGiven(output, "data-depth", Depth?.ToString().ToLowerInvariant());
            SetIfGiven(output, "data-min", Min?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            SetIfGiven(output, "data-max", Max?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            SetIfGiven(output, "data-week-number", WeekNumber?.ToString().ToLowerInvariant());
        }

        internal static void SetIfGiven(TagHelperOutput output, string name, string value)
        {
            if (value != null)
            {
                output.Attributes.SetAttribute(name, value);
            }
        }
    }
}
