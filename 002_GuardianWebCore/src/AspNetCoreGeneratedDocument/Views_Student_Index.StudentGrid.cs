#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    #line default
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    #nullable restore
#line (1,2)-(1,35) 1 "C:\dev\welroRel\Console\Client\GuardianWebCore\Views\_ViewImports.cshtml"
using UMS.Data.Models;

#line default
#line hidden
    using global::System;
    #nullable restore
#line (2,2)-(2,31) 2 "C:\dev\welroRel\Console\Client\GuardianWebCore\Views\_ViewImports.cshtml"
using Kendo.Mvc.UI;

#line default
#line hidden
    using global::UMS.Common;
    #nullable restore
#line (8,2)-(8,38) 3 "C:\dev\welroRel\Console\Client\GuardianWebCore\Views\_ViewImports.cshtml"
using GuardianWebCore.Extensions;

#line default
#line hidden
#line (9,2)-(9,56) 4 "C:\dev\welroRel\Console\Client\GuardianWebCore\Views\_ViewImports.cshtml"
using GuardianWebCore.ViewModels;

#line default
#line hidden
#line (10,2)-(10,57) 5 "C:\dev\welroRel\Console\Client\GuardianWebCore\Views\_ViewImports.cshtml"
using UMS.Data.Controllers;

#line default
#line hidden
    #line default
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Student/Index.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed partial class Views_Student_Index : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<StudentViewModel>
    {
        #pragma warning disable 1998
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
#nullable restore
#line (1,2)-(22,1) 10 "C:\dev\welroRel\Console\Client\GuardianWebCore\Views\Student\Index.cshtml"

#line default
#line hidden
            BeginContext(161, 7383, true);
            WriteLiteral(@"
<div class=""index-page-container"">
    <div class=""index-page-header"">
        <h1>Student Management</h1>
        <p>Manage student records, guardian relationships, and policy assignments</p>
    </div>

    <div class=""grid-container"">
        <div class=""grid-header"">
            <div class=""grid-title""><i class=""arrow-icon"">→</i> All Students</div>
        </div>

        <div>
            ");
            EndContext();
            BeginContext(8656, 5304, false);
#nullable restore
#line (21,14)-(89,15) 49 "C:\dev\welroRel\Console\Client\GuardianWebCore\Views\Student\Index.cshtml"
 await Component.InvokeAsync(nameof(MvcGrid), new {
            gridId = "grdStudent",
            searchPanelId = "Student-search",
            title = "",
            controller = "Student",
            defaultSortField = "StudentID",
            defaultSortDesc = "false",
            defaultView = "Active",
            lockButtons = true,
            disableFilterButtons = true,
            pagingPosition = "top",
            sortVar = "RecordSort",
            desc = "Student",
            allRights = (bool)(ViewData["AllRights"] ?? false),
            updateRights = (bool)(ViewData["UpdateRights"] ?? false),
            deleteRights = (bool)(ViewData["DeleteRights"] ?? false),
            print = false,
            toolTipBinding = nameof(StudentViewModel.ListToolTip),
            dateConcurrencyCheck = true,
            suppressExportPDF = true,
    });

#line default
#line hidden
            EndContext();
            BeginContext(13960, 31, true);
            WriteLiteral("\r\n        </div>\r\n    </div>\r\n");
            EndContext();
            BeginContext(13992, 174, true);
            WriteLiteral("\r\n<script src=\"~/js/filemanager.js\" asp-append-version=\"true\"></script>\r\n<link rel=\"stylesheet\" href=\"~/css/student.minimal.css\" asp-append-version=\"true\" />\r\n\r\n");
            EndContext();
            BeginContext(14173, 603, false);
            DefineSection("scripts", async() => {
                BeginContext(14191, 577, true);
                WriteLiteral(@"    <script>
        $(document).ready(function () {
            setShowInactiveCheckbox('grdStudent');
            $('#Student-search #btnApplyFilters').addClass('search-btn');
        });
    </script>
    <script src=""~/js/mvcgrid.min.js"" asp-append-version=""true"" defer onload=""this.onload=null;this.removeAttribute('defer')""></script>
");
                EndContext();
            }
            );
            BeginContext(14776, 5, true);
            WriteLiteral("\r\n\r\n");
            EndContext();
            BeginContext(14867, 140, false);
#nullable restore
#line (146,58)-(146,108) 56 "C:\dev\welroRel\Console\Client\GuardianWebCore\Views\Student\Index.cshtml"
            await Component.InvokeAsync(nameof(MenuNavForMvc));

#line default
#line hidden
            EndContext();
            BeginContext(15007, 4, true);
            WriteLiteral("\r\n\r\n");
            EndContext();
            BeginContext(15120, 209, false);
#nullable restore
#line (150,64)-(150,143) 58 "C:\dev\welroRel\Console\Client\GuardianWebCore\Views\Student\Index.cshtml"
            await Html.RenderPartialAsync("~/Views/PartialViews/JsVariablePartial.cshtml");

#line default
#line hidden
            EndContext();
            BeginContext(15330, 102, true);
            WriteLiteral("\r\n\r\n<div id=\"ClientCacheSettings\" data-controlname=\"fgStudent\" data-datasourceid=\"gridDataSource\"");
            EndContext();
            BeginContext(15433, 124, false);
            BeginWriteAttribute("data-fileid", "\r\n                data-fileid=\"", 15433, "\"", 15557, 1);
#nullable restore
#line (152,16)-(152,50) 58 "C:\dev\welroRel\Console\Client\GuardianWebCore\Views\Student\Index.cshtml"
WriteAttributeValue("", 15469, StringConstants.RecordFileWindowId, 15469, 88, false);

#line default
#line hidden
            EndWriteAttribute();
            BeginContext(15558, 92, true);
            WriteLiteral("\r\n                data-scriptactive=\"Y\"\r\n                data-persistfor=\"page\">");
            EndContext();
            BeginContext(15651, 39, false);
#nullable restore
#line (153,40)-(153,75) 58 "C:\dev\welroRel\Console\Client\GuardianWebCore\Views\Student\Index.cshtml"
Write(ViewBag.ClientVariableForJavaScript);

#line default
#line hidden
            EndContext();
            BeginContext(15690, 12, true);
            WriteLiteral("</div>\r\n\r\n");
            EndContext();
        }
        #pragma warning restore 1998

        private async global::System.Threading.Tasks.Task RenderSchemaModelFieldsAsync(global::System.Func<global::System.Threading.Tasks.Task> fieldsContent)
        {
            WriteLiteral("\r\n                                        ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("fields", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "f359835f8b51c7f638e969b19df3c89bab0b01ae6904489a7bd31b6bb76b2904112322", fieldsContent);
            __Kendo_Mvc_TagHelpers_DataSourceSchemaModelFieldsTagHelper = CreateTagHelper<global::Kendo.Mvc.TagHelpers.DataSourceSchemaModelFieldsTagHelper>();
            __tagHelperExecutionContext.Add(__Kendo_Mvc_TagHelpers_DataSourceSchemaModelFieldsTagHelper);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n                                    ");
        }
    }
}
#pragma warning restore 1591
