// Stand-in for the Kendo UI server library (not served here): <kendo-tooltip> renders a hidden
// element naming the widget it belongs to and its settings.
using System.Globalization;
using Microsoft.AspNetCore.Razor.TagHelpers;

namespace Kendo.Mvc.TagHelpers
{
    [HtmlTargetElement("kendo-tooltip")]
    public class TooltipTagHelper : TagHelper
    {
        /// <summary>Name (id) of the element the tooltip is shown on.</summary>
        public string Name { get; set; }

        /// <summary>Selector of the child elements that show it.</summary>
        public string Filter { get; set; }

        public string Position { get; set; }

        public double? Width { get; set; }

        /// <summary>Id of the template element that gives the tooltip's text.</summary>
        public string ContentTemplateId { get; set; }

        public override void Process(TagHelperContext context, TagHelperOutput output)
        {
            output.TagName = "div";
            output.TagMode = TagMode.StartTagAndEndTag;
            output.Content.Clear();
            output.Attributes.SetAttribute("data-role", "tooltip");
            output.Attributes.SetAttribute("data-for", Name);
            output.Attributes.SetAttribute("style", "display:none");
            DatePickerTagHelper.SetIfGiven(output, "data-filter", Filter);
            DatePickerTagHelper.SetIfGiven(output, "data-position", Position);
            DatePickerTagHelper.SetIfGiven(output, "data-width", Width?.ToString(CultureInfo.InvariantCulture));
            DatePickerTagHelper.SetIfGiven(output, "data-content-template-id", ContentTemplateId);
        }
    }
}
