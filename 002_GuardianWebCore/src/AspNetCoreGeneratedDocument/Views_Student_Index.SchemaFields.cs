/*
 * Renders twelve field elements for the grid's data source schema, one after another. Each element
 * carries two helpers at once: a schema field helper and a search settings field helper, so one
 * tag configures both. Every field runs the same steps: open a helper scope, create and attach
 * both helpers, assign their properties from shared attribute objects, run them, fill in empty
 * content, write the output and close the scope. The current execution context, the scope manager,
 * the runner and the two helper instances are class-level state that each block overwrites. Begin
 * and End calls must stay paired so each field closes before the next opens.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    #line default
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    #line default
    #line hidden
    #nullable restore
    using GuardianWebCore;

    #line default
    #line hidden
    #nullable restore
    #line 2 "/Views/Student/Index.cshtml"
    using GuardianWebCore.ViewModels;

    #line default
    #line hidden
    #nullable disable
    #nullable restore
    #line 3 "/Views/Student/Index.cshtml"
    using Kendo.Mvc.UI;

    #line default
    #line hidden
    #nullable disable
    #nullable restore
    #line 4 "/Views/Student/Index.cshtml"

    #line default
    #line hidden
    #nullable disable
    #nullable restore
    #line 5 "/Views/Student/Index.cshtml"
    using UMS.Common;

    #line default
    #line hidden
    #nullable disable
    internal sealed partial class Views_Student_Index : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<GuardianWebCore.ViewModels.StudentViewModel>
    {
        #line hidden
        /// <summary>
        /// Writes the field elements in order, with indentation literals between them. It awaits
        /// each element's helpers before starting the next, so fields reach the page and the
        /// helpers in the order they appear here. It takes no arguments and reads only class-level
        /// state. If a helper throws or a string cast fails, the exception escapes at once and the
        /// remaining fields are not written.
        /// </summary>
        private async global::System.Threading.Tasks.Task WriteSchemaModelFieldsAsync()
        {
            // Whitespace written before each field keeps the surrounding markup's line breaks and
            // indentation. It has no effect on how the grid reads the schema.
            WriteLiteral("\r\n                                            ");
            // Pushes a new execution context for a field element that has both a start and an end
            // tag and becomes the current context. The empty async delegate is the element's child
            // content, so the field has no body. The identifier string differs in every block and
            // ties this context to this one element.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("field", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "f359835f8b51c7f638e969b19df3c89bab0b01ae6904489a7bd31b6bb76b2904112684", async() => {
            }
            );
            // Creates a fresh schema field helper for this element. The class field holding it is
            // reassigned in every block, so after this line it refers only to the current field.
            // Properties set on an earlier field's helper do not carry over.
            __Kendo_Mvc_TagHelpers_DataSourceSchemaModelFieldTaghelper = CreateTagHelper<global::Kendo.Mvc.TagHelpers.DataSourceSchemaModelFieldTaghelper>();
            __tagHelperExecutionContext.Add(__Kendo_Mvc_TagHelpers_DataSourceSchemaModelFieldTaghelper);
            // Adding the search settings helper to the same context makes both helpers run against
            // the one field element. Because of that, registering a field as searchable needs no
            // separate tag.
            __Kendo_Mvc_TagHelpers_GridSearchSettingsFieldTagHelper = CreateTagHelper<global::Kendo.Mvc.TagHelpers.GridSearchSettingsFieldTagHelper>();
            __tagHelperExecutionContext.Add(__Kendo_Mvc_TagHelpers_GridSearchSettingsFieldTagHelper);
            // Both helpers take their Name from the same attribute object, so the schema field and
            // the searchable field always name the same property. Changing the attribute renames
            // both together. The cast throws at run time if the attribute value is not a string.
            __Kendo_Mvc_TagHelpers_DataSourceSchemaModelFieldTaghelper.Name = (string)__tagHelperAttribute_20.Value;
            // Each helper binding records the attribute on the element's attribute list as well as
            // setting the property. That keeps the list in step with what the helpers were given.
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_20);
            __Kendo_Mvc_TagHelpers_GridSearchSettingsFieldTagHelper.Name = (string)__tagHelperAttribute_20.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_20);
            // From is set only on the schema helper and names the source property the field reads
            // from. The search helper takes no From value, so searching goes by Name alone.
            __Kendo_Mvc_TagHelpers_DataSourceSchemaModelFieldTaghelper.From = (string)__tagHelperAttribute_21.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_21);
            // The Type attribute object here is shared across blocks. The first three fields and
            // the seventh, eighth, ninth, eleventh and twelfth all read their type from
            // __tagHelperAttribute_22. Changing that object changes the type of every one of those
            // fields at once.
            __Kendo_Mvc_TagHelpers_DataSourceSchemaModelFieldTaghelper.Type = (string)__tagHelperAttribute_22.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_22);
            // Runs both attached helpers against the current context and waits for them to finish.
            // Only after this does the output hold what the helpers produced for this field.
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            // When neither helper has set the content, the element's own child content is rendered
            // into the output. Here that is the empty delegate, so the content ends up empty
            // rather than left unset.
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            // Writes whatever the helpers left in the output for this field, such as its tag,
            // attributes and content, into the page at this position.
            Write(__tagHelperExecutionContext.Output);
            // Pops this field's context and restores the enclosing one as current. Skipping it
            // would leave the next Begin nested inside this field instead of beside it.
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n                                            ");
            // Second field: the same steps with its own Name and From attributes. The helper
            // instances created below replace those of the first field.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("field", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "f359835f8b51c7f638e969b19df3c89bab0b01ae6904489a7bd31b6bb76b2904115226", async() => {
            }
            );
            __Kendo_Mvc_TagHelpers_DataSourceSchemaModelFieldTaghelper = CreateTagHelper<global::Kendo.Mvc.TagHelpers.DataSourceSchemaModelFieldTaghelper>();
            __tagHelperExecutionContext.Add(__Kendo_Mvc_TagHelpers_DataSourceSchemaModelFieldTaghelper);
            __Kendo_Mvc_TagHelpers_GridSearchSettingsFieldTagHelper = CreateTagHelper<global::Kendo.Mvc.TagHelpers.GridSearchSettingsFieldTagHelper>();
            __tagHelperExecutionContext.Add(__Kendo_Mvc_TagHelpers_GridSearchSettingsFieldTagHelper);
            __Kendo_Mvc_TagHelpers_DataSourceSchemaModelFieldTaghelper.Name = (string)__tagHelperAttribute_23.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_23);
            __Kendo_Mvc_TagHelpers_GridSearchSettingsFieldTagHelper.Name = (string)__tagHelperAttribute_23.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_23);
            __Kendo_Mvc_TagHelpers_DataSourceSchemaModelFieldTaghelper.From = (string)__tagHelperAttribute_24.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_24);
            // Shares the Type attribute object with the first field, so both fields always have
            // the same data type.
            __Kendo_Mvc_TagHelpers_DataSourceSchemaModelFieldTaghelper.Type = (string)__tagHelperAttribute_22.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_22);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n                                            ");
            // Third field, again a plain field with Name, From and the shared Type, and no default
            // value.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("field", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "f359835f8b51c7f638e969b19df3c89bab0b01ae6904489a7bd31b6bb76b2904117768", async() => {
            }
            );
            __Kendo_Mvc_TagHelpers_DataSourceSchemaModelFieldTaghelper = CreateTagHelper<global::Kendo.Mvc.TagHelpers.DataSourceSchemaModelFieldTaghelper>();
            __tagHelperExecutionContext.Add(__Kendo_Mvc_TagHelpers_DataSourceSchemaModelFieldTaghelper);
            __Kendo_Mvc_TagHelpers_GridSearchSettingsFieldTagHelper = CreateTagHelper<global::Kendo.Mvc.TagHelpers.GridSearchSettingsFieldTagHelper>();
            __tagHelperExecutionContext.Add(__Kendo_Mvc_TagHelpers_GridSearchSettingsFieldTagHelper);
            __Kendo_Mvc_TagHelpers_DataSourceSchemaModelFieldTaghelper.Name = (string)__tagHelperAttribute_25.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_25);
            __Kendo_Mvc_TagHelpers_GridSearchSettingsFieldTagHelper.Name = (string)__tagHelperAttribute_25.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_25);
            __Kendo_Mvc_TagHelpers_DataSourceSchemaModelFieldTaghelper.From = (string)__tagHelperAttribute_26.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_26);
            // Again __tagHelperAttribute_22, the same type as the first two fields.
            __Kendo_Mvc_TagHelpers_DataSourceSchemaModelFieldTaghelper.Type = (string)__tagHelperAttribute_22.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_22);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n                                            ");
            // Fourth field, the first whose type comes from a different attribute object than the
            // earlier fields.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("field", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "f359835f8b51c7f638e969b19df3c89bab0b01ae6904489a7bd31b6bb76b2904120310", async() => {
            }
            );
            __Kendo_Mvc_TagHelpers_DataSourceSchemaModelFieldTaghelper = CreateTagHelper<global::Kendo.Mvc.TagHelpers.DataSourceSchemaModelFieldTaghelper>();
            __tagHelperExecutionContext.Add(__Kendo_Mvc_TagHelpers_DataSourceSchemaModelFieldTaghelper);
            __Kendo_Mvc_TagHelpers_GridSearchSettingsFieldTagHelper = CreateTagHelper<global::Kendo.Mvc.TagHelpers.GridSearchSettingsFieldTagHelper>();
            __tagHelperExecutionContext.Add(__Kendo_Mvc_TagHelpers_GridSearchSettingsFieldTagHelper);
            __Kendo_Mvc_TagHelpers_DataSourceSchemaModelFieldTaghelper.Name = (string)__tagHelperAttribute_27.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_27);
            __Kendo_Mvc_TagHelpers_GridSearchSettingsFieldTagHelper.Name = (string)__tagHelperAttribute_27.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_27);
            __Kendo_Mvc_TagHelpers_DataSourceSchemaModelFieldTaghelper.From = (string)__tagHelperAttribute_28.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_28);
            // __tagHelperAttribute_29 is used only by this field, so its type can change without
            // affecting any other field.
            __Kendo_Mvc_TagHelpers_DataSourceSchemaModelFieldTaghelper.Type = (string)__tagHelperAttribute_29.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_29);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n                                            ");
            // Fifth field, which starts a pair of fields sharing a Type attribute object distinct
            // from the earlier ones.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("field", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "f359835f8b51c7f638e969b19df3c89bab0b01ae6904489a7bd31b6bb76b2904122852", async() => {
            }
            );
            __Kendo_Mvc_TagHelpers_DataSourceSchemaModelFieldTaghelper = CreateTagHelper<global::Kendo.Mvc.TagHelpers.DataSourceSchemaModelFieldTaghelper>();
            __tagHelperExecutionContext.Add(__Kendo_Mvc_TagHelpers_DataSourceSchemaModelFieldTaghelper);
            __Kendo_Mvc_TagHelpers_GridSearchSettingsFieldTagHelper = CreateTagHelper<global::Kendo.Mvc.TagHelpers.GridSearchSettingsFieldTagHelper>();
            __tagHelperExecutionContext.Add(__Kendo_Mvc_TagHelpers_GridSearchSettingsFieldTagHelper);
            __Kendo_Mvc_TagHelpers_DataSourceSchemaModelFieldTaghelper.Name = (string)__tagHelperAttribute_30.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_30);
            __Kendo_Mvc_TagHelpers_GridSearchSettingsFieldTagHelper.Name = (string)__tagHelperAttribute_30.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_30);
            __Kendo_Mvc_TagHelpers_DataSourceSchemaModelFieldTaghelper.From = (string)__tagHelperAttribute_31.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_31);
            // __tagHelperAttribute_32 is read here and again by the sixth field, so those two
            // fields always share a type.
            __Kendo_Mvc_TagHelpers_DataSourceSchemaModelFieldTaghelper.Type = (string)__tagHelperAttribute_32.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_32);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n                                            ");
            // Sixth field, a plain field with Name, From and Type and no default value.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("field", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "f359835f8b51c7f638e969b19df3c89bab0b01ae6904489a7bd31b6bb76b2904125394", async() => {
            }
            );
            __Kendo_Mvc_TagHelpers_DataSourceSchemaModelFieldTaghelper = CreateTagHelper<global::Kendo.Mvc.TagHelpers.DataSourceSchemaModelFieldTaghelper>();
            __tagHelperExecutionContext.Add(__Kendo_Mvc_TagHelpers_DataSourceSchemaModelFieldTaghelper);
            __Kendo_Mvc_TagHelpers_GridSearchSettingsFieldTagHelper = CreateTagHelper<global::Kendo.Mvc.TagHelpers.GridSearchSettingsFieldTagHelper>();
            __tagHelperExecutionContext.Add(__Kendo_Mvc_TagHelpers_GridSearchSettingsFieldTagHelper);
            __Kendo_Mvc_TagHelpers_DataSourceSchemaModelFieldTaghelper.Name = (string)__tagHelperAttribute_33.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_33);
            __Kendo_Mvc_TagHelpers_GridSearchSettingsFieldTagHelper.Name = (string)__tagHelperAttribute_33.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_33);
            __Kendo_Mvc_TagHelpers_DataSourceSchemaModelFieldTaghelper.From = (string)__tagHelperAttribute_34.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_34);
            // Same Type attribute object as the fifth field, as noted above.
            __Kendo_Mvc_TagHelpers_DataSourceSchemaModelFieldTaghelper.Type = (string)__tagHelperAttribute_32.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_32);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n                                            ");
            // Seventh field, which goes back to the type shared by the first three fields.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("field", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "f359835f8b51c7f638e969b19df3c89bab0b01ae6904489a7bd31b6bb76b2904127936", async() => {
            }
            );
            __Kendo_Mvc_TagHelpers_DataSourceSchemaModelFieldTaghelper = CreateTagHelper<global::Kendo.Mvc.TagHelpers.DataSourceSchemaModelFieldTaghelper>();
            __tagHelperExecutionContext.Add(__Kendo_Mvc_TagHelpers_DataSourceSchemaModelFieldTaghelper);
            __Kendo_Mvc_TagHelpers_GridSearchSettingsFieldTagHelper = CreateTagHelper<global::Kendo.Mvc.TagHelpers.GridSearchSettingsFieldTagHelper>();
            __tagHelperExecutionContext.Add(__Kendo_Mvc_TagHelpers_GridSearchSettingsFieldTagHelper);
            __Kendo_Mvc_TagHelpers_DataSourceSchemaModelFieldTaghelper.Name = (string)__tagHelperAttribute_35.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_35);
            __Kendo_Mvc_TagHelpers_GridSearchSettingsFieldTagHelper.Name = (string)__tagHelperAttribute_35.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_35);
            __Kendo_Mvc_TagHelpers_DataSourceSchemaModelFieldTaghelper.From = (string)__tagHelperAttribute_36.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_36);
            // Shares __tagHelperAttribute_22 with the first three fields.
            __Kendo_Mvc_TagHelpers_DataSourceSchemaModelFieldTaghelper.Type = (string)__tagHelperAttribute_22.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_22);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n                                            ");
            // Eighth field, a plain field with no default value.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("field", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "f359835f8b51c7f638e969b19df3c89bab0b01ae6904489a7bd31b6bb76b2904130478", async() => {
            }
            );
            __Kendo_Mvc_TagHelpers_DataSourceSchemaModelFieldTaghelper = CreateTagHelper<global::Kendo.Mvc.TagHelpers.DataSourceSchemaModelFieldTaghelper>();
            __tagHelperExecutionContext.Add(__Kendo_Mvc_TagHelpers_DataSourceSchemaModelFieldTaghelper);
            __Kendo_Mvc_TagHelpers_GridSearchSettingsFieldTagHelper = CreateTagHelper<global::Kendo.Mvc.TagHelpers.GridSearchSettingsFieldTagHelper>();
            __tagHelperExecutionContext.Add(__Kendo_Mvc_TagHelpers_GridSearchSettingsFieldTagHelper);
            __Kendo_Mvc_TagHelpers_DataSourceSchemaModelFieldTaghelper.Name = (string)__tagHelperAttribute_37.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_37);
            __Kendo_Mvc_TagHelpers_GridSearchSettingsFieldTagHelper.Name = (string)__tagHelperAttribute_37.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_37);
            __Kendo_Mvc_TagHelpers_DataSourceSchemaModelFieldTaghelper.From = (string)__tagHelperAttribute_38.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_38);
            __Kendo_Mvc_TagHelpers_DataSourceSchemaModelFieldTaghelper.Type = (string)__tagHelperAttribute_22.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_22);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n                                            ");
            // Ninth field, the last one set without a default value.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("field", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "f359835f8b51c7f638e969b19df3c89bab0b01ae6904489a7bd31b6bb76b2904133020", async() => {
            }
            );
            __Kendo_Mvc_TagHelpers_DataSourceSchemaModelFieldTaghelper = CreateTagHelper<global::Kendo.Mvc.TagHelpers.DataSourceSchemaModelFieldTaghelper>();
            __tagHelperExecutionContext.Add(__Kendo_Mvc_TagHelpers_DataSourceSchemaModelFieldTaghelper);
            __Kendo_Mvc_TagHelpers_GridSearchSettingsFieldTagHelper = CreateTagHelper<global::Kendo.Mvc.TagHelpers.GridSearchSettingsFieldTagHelper>();
            __tagHelperExecutionContext.Add(__Kendo_Mvc_TagHelpers_GridSearchSettingsFieldTagHelper);
            __Kendo_Mvc_TagHelpers_DataSourceSchemaModelFieldTaghelper.Name = (string)__tagHelperAttribute_39.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_39);
            __Kendo_Mvc_TagHelpers_GridSearchSettingsFieldTagHelper.Name = (string)__tagHelperAttribute_39.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_39);
            __Kendo_Mvc_TagHelpers_DataSourceSchemaModelFieldTaghelper.From = (string)__tagHelperAttribute_40.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_40);
            __Kendo_Mvc_TagHelpers_DataSourceSchemaModelFieldTaghelper.Type = (string)__tagHelperAttribute_22.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_22);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n                                            ");
            // Tenth field, the first of three that also set a default value on the schema helper.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("field", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "f359835f8b51c7f638e969b19df3c89bab0b01ae6904489a7bd31b6bb76b2904135562", async() => {
            }
            );
            __Kendo_Mvc_TagHelpers_DataSourceSchemaModelFieldTaghelper = CreateTagHelper<global::Kendo.Mvc.TagHelpers.DataSourceSchemaModelFieldTaghelper>();
            __tagHelperExecutionContext.Add(__Kendo_Mvc_TagHelpers_DataSourceSchemaModelFieldTaghelper);
            __Kendo_Mvc_TagHelpers_GridSearchSettingsFieldTagHelper = CreateTagHelper<global::Kendo.Mvc.TagHelpers.GridSearchSettingsFieldTagHelper>();
            __tagHelperExecutionContext.Add(__Kendo_Mvc_TagHelpers_GridSearchSettingsFieldTagHelper);
            __Kendo_Mvc_TagHelpers_DataSourceSchemaModelFieldTaghelper.Name = (string)__tagHelperAttribute_41.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_41);
            __Kendo_Mvc_TagHelpers_GridSearchSettingsFieldTagHelper.Name = (string)__tagHelperAttribute_41.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_41);
            __Kendo_Mvc_TagHelpers_DataSourceSchemaModelFieldTaghelper.From = (string)__tagHelperAttribute_42.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_42);
            // __tagHelperAttribute_43 is used only by this field, so it is the only field of its
            // type among those that set a default.
            __Kendo_Mvc_TagHelpers_DataSourceSchemaModelFieldTaghelper.Type = (string)__tagHelperAttribute_43.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_43);
            // The default value here is an expression rather than a static attribute, so it is
            // assigned directly, and it is null. The search helper has no matching property and is
            // not touched.
            __Kendo_Mvc_TagHelpers_DataSourceSchemaModelFieldTaghelper.DefaultValue = null;
            // Because DefaultValue is a bound expression and not a shared attribute object, it is
            // recorded on the element under its attribute name with its current value, null,
            // written in double quotes. This keeps the element's attribute list matching the
            // helper property.
            __tagHelperExecutionContext.AddTagHelperAttribute("default-value", __Kendo_Mvc_TagHelpers_DataSourceSchemaModelFieldTaghelper.DefaultValue, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n                                            ");
            // Eleventh field, with the shared type and a default value, like the tenth field.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("field", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "f359835f8b51c7f638e969b19df3c89bab0b01ae6904489a7bd31b6bb76b2904138672", async() => {
            }
            );
            __Kendo_Mvc_TagHelpers_DataSourceSchemaModelFieldTaghelper = CreateTagHelper<global::Kendo.Mvc.TagHelpers.DataSourceSchemaModelFieldTaghelper>();
            __tagHelperExecutionContext.Add(__Kendo_Mvc_TagHelpers_DataSourceSchemaModelFieldTaghelper);
            __Kendo_Mvc_TagHelpers_GridSearchSettingsFieldTagHelper = CreateTagHelper<global::Kendo.Mvc.TagHelpers.GridSearchSettingsFieldTagHelper>();
            __tagHelperExecutionContext.Add(__Kendo_Mvc_TagHelpers_GridSearchSettingsFieldTagHelper);
            __Kendo_Mvc_TagHelpers_DataSourceSchemaModelFieldTaghelper.Name = (string)__tagHelperAttribute_44.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_44);
            __Kendo_Mvc_TagHelpers_GridSearchSettingsFieldTagHelper.Name = (string)__tagHelperAttribute_44.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_44);
            __Kendo_Mvc_TagHelpers_DataSourceSchemaModelFieldTaghelper.From = (string)__tagHelperAttribute_45.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_45);
            __Kendo_Mvc_TagHelpers_DataSourceSchemaModelFieldTaghelper.Type = (string)__tagHelperAttribute_22.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_22);
            // Again a null default value, assigned and recorded the same way as in the tenth
            // field.
            __Kendo_Mvc_TagHelpers_DataSourceSchemaModelFieldTaghelper.DefaultValue = null;
            __tagHelperExecutionContext.AddTagHelperAttribute("default-value", __Kendo_Mvc_TagHelpers_DataSourceSchemaModelFieldTaghelper.DefaultValue, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n                                            ");
            // Twelfth and last field, with the shared type and a null default value, the same as
            // the eleventh.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("field", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "f359835f8b51c7f638e969b19df3c89bab0b01ae6904489a7bd31b6bb76b2904141782", async() => {
            }
            );
            __Kendo_Mvc_TagHelpers_DataSourceSchemaModelFieldTaghelper = CreateTagHelper<global::Kendo.Mvc.TagHelpers.DataSourceSchemaModelFieldTaghelper>();
            __tagHelperExecutionContext.Add(__Kendo_Mvc_TagHelpers_DataSourceSchemaModelFieldTaghelper);
            __Kendo_Mvc_TagHelpers_GridSearchSettingsFieldTagHelper = CreateTagHelper<global::Kendo.Mvc.TagHelpers.GridSearchSettingsFieldTagHelper>();
            __tagHelperExecutionContext.Add(__Kendo_Mvc_TagHelpers_GridSearchSettingsFieldTagHelper);
            __Kendo_Mvc_TagHelpers_DataSourceSchemaModelFieldTaghelper.Name = (string)__tagHelperAttribute_46.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_46);
            __Kendo_Mvc_TagHelpers_GridSearchSettingsFieldTagHelper.Name = (string)__tagHelperAttribute_46.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_46);
            __Kendo_Mvc_TagHelpers_DataSourceSchemaModelFieldTaghelper.From = (string)__tagHelperAttribute_47.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_47);
            __Kendo_Mvc_TagHelpers_DataSourceSchemaModelFieldTaghelper.Type = (string)__tagHelperAttribute_22.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_22);
            // A null default value, handled the same way as in the two previous fields.
            __Kendo_Mvc_TagHelpers_DataSourceSchemaModelFieldTaghelper.DefaultValue = null;
            __tagHelperExecutionContext.AddTagHelperAttribute("default-value", __Kendo_Mvc_TagHelpers_DataSourceSchemaModelFieldTaghelper.DefaultValue, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            // The closing literal is indented less than the others, which lines up the markup that
            // follows with the enclosing element. It is written after the last scope has closed.
            WriteLiteral("\r\n                                        ");
        }
    }
}
#pragma warning restore 1591
