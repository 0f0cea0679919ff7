/*
 * Holds the state a Razor page needs to render the student timetable view against a
 * StudentViewModel. One field exists for each tag helper type the page uses: a date picker, a
 * scheduler with its PDF, toolbar, custom tool, messages, views, data source, schema and editable
 * settings, a tooltip and a script tag. The scope manager is built lazily from the page's own
 * start and end writing-scope methods, so tag helpers can capture their child content while the
 * page renders.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    #line default
    using System;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.TagHelpers;
    using Kendo.Mvc;
    using Kendo.Mvc.UI;
    using GuardianWebCore;
    using GuardianWebCore.Models;
    using GuardianWebCore.ViewModels;
    using Microsoft.AspNetCore.Http;
    #nullable restore
  
    using System.Security.Claims;

#line default
#line hidden
    #nullable disable
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Student/Index.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed partial class Views_Student_Index : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<GuardianWebCore.ViewModels.StudentViewModel>
    {
        /// <summary>
        /// Tracks the tag helper element currently being processed, including its attributes and
        /// output, while the page renders.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        /// <summary>
        /// Scratch buffer for a tag helper attribute value that is built from mixed text and code
        /// before it is assigned to the helper.
        /// </summary>
        private string __tagHelperStringValueBuffer;
        /// <summary>
        /// Starts null and is filled on first use by the property below, so the manager is created
        /// at most once per page instance.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __tagHelperScopeManager
        {
            get
            {
                // The null check makes creation lazy. Every later read returns the same instance,
                // so scopes opened by one tag helper are closed on the same manager.
                if (this.__backed__tagHelperScopeManager == null)
                {
                    // The page's StartTagHelperWritingScope and EndTagHelperWritingScope are
                    // passed as delegates. Nested content therefore writes into a temporary buffer
                    // instead of the response until its scope ends.
                    this.__backed__tagHelperScopeManager = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager(StartTagHelperWritingScope, EndTagHelperWritingScope);
                }
                return this.__backed__tagHelperScopeManager;
            }
        }
        /// <summary>
        /// Date picker helper, held separately from the scheduler helpers that follow.
        /// </summary>
        private global::Kendo.Mvc.TagHelpers.DatePickerTagHelper __Kendo_Mvc_TagHelpers_DatePickerTagHelper;
        /// <summary>
        /// Root scheduler helper. The fields below it are its nested settings and are populated as
        /// their child elements are processed.
        /// </summary>
        private global::Kendo.Mvc.TagHelpers.SchedulerTagHelper __Kendo_Mvc_TagHelpers_SchedulerTagHelper;
        private global::Kendo.Mvc.TagHelpers.SchedulerPdfSettingsTagHelper __Kendo_Mvc_TagHelpers_SchedulerPdfSettingsTagHelper;
        private global::Kendo.Mvc.TagHelpers.SchedulerToolbarsTagHelper __Kendo_Mvc_TagHelpers_SchedulerToolbarsTagHelper;
        /// <summary>
        /// The custom tool collection groups the individual custom toolbar tool helpers held in the
        /// next field.
        /// </summary>
        private global::Kendo.Mvc.TagHelpers.SchedulerToolbarCustomToolTagHelperCollection __Kendo_Mvc_TagHelpers_SchedulerToolbarCustomToolTagHelperCollection;
        private global::Kendo.Mvc.TagHelpers.SchedulerToolbarCustomToolTagHelper __Kendo_Mvc_TagHelpers_SchedulerToolbarCustomToolTagHelper;
        private global::Kendo.Mvc.TagHelpers.SchedulerMessagesSettingsTagHelper __Kendo_Mvc_TagHelpers_SchedulerMessagesSettingsTagHelper;
        private global::Kendo.Mvc.TagHelpers.SchedulerViewsTagHelper __Kendo_Mvc_TagHelpers_SchedulerViewsTagHelper;
        private global::Kendo.Mvc.TagHelpers.SchedulerViewTagHelper __Kendo_Mvc_TagHelpers_SchedulerViewTagHelper;
        /// <summary>
        /// Data source helper whose transport and read settings, held in the next fields, control
        /// how scheduler entries are requested.
        /// </summary>
        private global::Kendo.Mvc.TagHelpers.SchedulerDataSourceTagHelper __Kendo_Mvc_TagHelpers_SchedulerDataSourceTagHelper;
        private global::Kendo.Mvc.TagHelpers.DataSourceTransportSettingsTagHelper __Kendo_Mvc_TagHelpers_DataSourceTransportSettingsTagHelper;
        private global::Kendo.Mvc.TagHelpers.DatasourceTransportReadSettingsTagHelper __Kendo_Mvc_TagHelpers_DatasourceTransportReadSettingsTagHelper;
        private global::Kendo.Mvc.TagHelpers.PivotDataSourceTransportReadSettingsTagHelper __Kendo_Mvc_TagHelpers_PivotDataSourceTransportReadSettingsTagHelper;
        private global::Kendo.Mvc.TagHelpers.SchedulerDataSourceSchemaSettingsTagHelper __Kendo_Mvc_TagHelpers_SchedulerDataSourceSchemaSettingsTagHelper;
        private global::Kendo.Mvc.TagHelpers.SchedulerDataSourceSchemaModelSettingsTagHelper __Kendo_Mvc_TagHelpers_SchedulerDataSourceSchemaModelSettingsTagHelper;
        private global::Kendo.Mvc.TagHelpers.DataSourceSchemaModelFieldsTagHelper __Kendo_Mvc_TagHelpers_DataSourceSchemaModelFieldsTagHelper;
        private global::Kendo.Mvc.TagHelpers.DataSourceSchemaModelFieldTaghelper __Kendo_Mvc_TagHelpers_DataSourceSchemaModelFieldTaghelper;
        private global::Kendo.Mvc.TagHelpers.GridSearchSettingsFieldTagHelper __Kendo_Mvc_TagHelpers_GridSearchSettingsFieldTagHelper;
        private global::Kendo.Mvc.TagHelpers.SchedulerEditableSettingsTagHelper __Kendo_Mvc_TagHelpers_SchedulerEditableSettingsTagHelper;
        /// <summary>
        /// Tooltip helper, separate from the scheduler configuration.
        /// </summary>
        private global::Kendo.Mvc.TagHelpers.TooltipTagHelper __Kendo_Mvc_TagHelpers_TooltipTagHelper;
        /// <summary>
        /// Script tag helper for a script element on the page.
        /// </summary>
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.ScriptTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper;
    }
}
#pragma warning restore 1591
