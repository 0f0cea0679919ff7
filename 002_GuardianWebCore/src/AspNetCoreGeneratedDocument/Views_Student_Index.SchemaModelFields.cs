/*
 * Renders a Kendo data source schema model fields element on the student index page through the
 * enclosing page's writer and tag helper state. It opens a tag helper scope, attaches and runs the
 * fields tag helper, writes its output, then closes the scope.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Razor.TagHelpers;

    [Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Student/Index.cshtml")]
    internal sealed partial class Views_Student_Index : Microsoft.AspNetCore.Mvc.Razor.RazorPage<GuardianWebCore.ViewModels.StudentViewModel>
    {
        private sealed partial class SchemaModelFieldsWriter
        {
            internal async Task RenderSchemaModelFieldsAsync()
            {
                page.WriteLiteral("\r\n                                        ");
                // The child-content delegate is created once and cached in fieldsChildContent.
                // Begin replaces the page's current execution context until End.
                page.__tagHelperExecutionContext = page.__tagHelperScopeManager.Begin("fields", TagMode.StartTagAndEndTag, "f359835f8b51c7f638e969b19df3c89bab0b01ae6904489a7bd31b6bb76b2904112194", fieldsChildContent ?? (fieldsChildContent = new Func<Task>(RenderFieldsChildContentAsync)));
                page.__Kendo_Mvc_TagHelpers_DataSourceSchemaModelFieldsTagHelper = page.CreateTagHelper<Kendo.Mvc.TagHelpers.DataSourceSchemaModelFieldsTagHelper>();
                page.__tagHelperExecutionContext.Add(page.__Kendo_Mvc_TagHelpers_DataSourceSchemaModelFieldsTagHelper);
                await page.__tagHelperRunner.RunAsync(page.__tagHelperExecutionContext);
                // If the helper did not set content itself, SetOutputContentAsync runs the child
                // content so nested fields still render.
                if (!page.__tagHelperExecutionContext.Output.IsContentModified)
                {
                    await page.__tagHelperExecutionContext.SetOutputContentAsync();
                }
                page.Write(page.__tagHelperExecutionContext.Output);
                // End restores the enclosing element's context, so Begin and End must stay paired.
                page.__tagHelperExecutionContext = page.__tagHelperScopeManager.End();
                page.WriteLiteral("\r\n                                    ");
            }
        }
    }
}
#pragma warning restore 1591
