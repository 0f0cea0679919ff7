/*
 * Renders the reports settings page. It has drop-downs for caseworker, activity type, category and
 * report interval, two Kendo date pickers for a custom range, and panels whose buttons open
 * monthly PDF downloads. ExecuteAsync writes the HTML in document order, taking every list and
 * selected value from ViewBag, and a Head section chooses which script and stylesheet to load from
 * ViewBag.useDebug. The page's inline JavaScript reads each control by element id and navigates to
 * the Reports Index action or to DownloadMonthPdf with those values as query parameters, so the
 * control names written here must match the ids the script looks up. The thread culture is read
 * once and shared by both date pickers and the client-side kendo.culture call.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
	#line default
	using GuardianWebCore.Models;
	using System.Threading;
	using UMS.Data.Models.Absence;
	#line hidden
	#line 1 "D:\guardian-repo2\Guardian\GuardianWebCore\Views\_ViewImports.cshtml"
using System;

#line default
#line hidden
	#line 2 "D:\guardian-repo2\Guardian\GuardianWebCore\Views\_ViewImports.cshtml"
using System.Collections.Generic;

#line default
#line hidden
	#line 3 "D:\guardian-repo2\Guardian\GuardianWebCore\Views\_ViewImports.cshtml"
using System.Linq;

#line default
#line hidden
	#line 4 "D:\guardian-repo2\Guardian\GuardianWebCore\Views\_ViewImports.cshtml"
using System.Threading.Tasks;

#line default
#line hidden
	#line 5 "D:\guardian-repo2\Guardian\GuardianWebCore\Views\_ViewImports.cshtml"
using Microsoft.AspNetCore.Mvc;

#line default
#line hidden
	#line 6 "D:\guardian-repo2\Guardian\GuardianWebCore\Views\_ViewImports.cshtml"
using Microsoft.AspNetCore.Mvc.Rendering;

#line default
#line hidden
	#line 7 "D:\guardian-repo2\Guardian\GuardianWebCore\Views\_ViewImports.cshtml"
using Microsoft.AspNetCore.Mvc.ViewFeatures;

#line default
#line hidden
	#line 8 "D:\guardian-repo2\Guardian\GuardianWebCore\Views\_ViewImports.cshtml"

#line default
#line hidden
	#line 9 "D:\guardian-repo2\Guardian\GuardianWebCore\Views\_ViewImports.cshtml"
using System.Security.Claims;

#line default
#line hidden
	/// <summary>
	/// The page is typed as dynamic, so no model is used: all data comes through ViewBag, and
	/// member access on it is resolved only at run time.
	/// </summary>
	[global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Reports/Index.cshtml")]
	[global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
	internal sealed class Views_Reports_Index : Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
	{
		#line hidden
		/// <summary>
		/// Static and shared by every render. The picker's name "fromDate" is the id that every
		/// script function passes to getElementById, so renaming it breaks reading the start date.
		/// </summary>
		private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("name", "fromDate", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
		/// <summary>
		/// One format shared by both pickers: day, full month name and four-digit year, separated
		/// by slashes.
		/// </summary>
		private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_1 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("format", "dd/MMMM/yyyy", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
		/// <summary>
		/// Not bound to a tag helper property. It is added later with AddHtmlAttribute and copied
		/// into the output as a Bootstrap title attribute.
		/// </summary>
		private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_2 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("data-bs-title", new global::Microsoft.AspNetCore.Html.HtmlString("Fra dato"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
		/// <summary>
		/// Name of the second picker, read by the script as "toDate"; it must stay distinct from
		/// the first picker's name.
		/// </summary>
		private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_3 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("name", "toDate", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
		private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_4 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("data-bs-title", new global::Microsoft.AspNetCore.Html.HtmlString("Til dato"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
		#line hidden
		#pragma warning disable 0649
		/// <summary>
		/// Context of the tag helper element being rendered. Begin on the scope manager sets it and
		/// End replaces it with the enclosing context.
		/// </summary>
		private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
		#pragma warning restore 0649
		/// <summary>
		/// Executes every tag helper added to the current execution context when RunAsync is
		/// awaited.
		/// </summary>
		private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
		/// <summary>
		/// Receives the text captured between BeginWriteTagHelperAttribute and
		/// EndWriteTagHelperAttribute, here the culture name, before it is assigned to the picker.
		/// </summary>
		private string __tagHelperStringValueBuffer;
		private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
		/// <summary>
		/// Created lazily on first access and then reused. It is given the page's start and end
		/// writing-scope callbacks so tag helper child content is captured instead of written
		/// straight to the response.
		/// </summary>
		private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __tagHelperScopeManager
		{
			get
			{
				if (__backed__tagHelperScopeManager == null)
				{
					// Runs only when the backing field is still null, so one manager serves both
					// date pickers in a render.
					__backed__tagHelperScopeManager = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager(StartTagHelperWritingScope, EndTagHelperWritingScope);
				}
				return __backed__tagHelperScopeManager;
			}
		}
		/// <summary>
		/// A single field reused for both pickers. Each Begin block assigns it a fresh instance
		/// from CreateTagHelper, so settings from the first picker never carry over to the second.
		/// </summary>
		private global::Kendo.Mvc.TagHelpers.DatePickerTagHelper __Kendo_Mvc_TagHelpers_DatePickerTagHelper;
		#pragma warning disable 1998
		/// <summary>
		/// Writes the whole page sequentially. Output order is the order of calls, so moving a
		/// block moves its HTML, and the script near the end depends on elements written earlier.
		/// </summary>
		public async override global::System.Threading.Tasks.Task ExecuteAsync()
		{
			#line hidden
#nullable restore
#line 2 "D:\guardian-repo2\Guardian\GuardianWebCore\Views\Reports\Index.cshtml"
  
    // Culture name such as "da-DK". It feeds the culture attribute of both pickers and the
    // kendo.culture call so server and client format dates alike.
    string culture = Thread.CurrentThread.CurrentCulture.ToString();

#line default
#line hidden
#nullable disable
			WriteLiteral("\r\n");
			// Registers the Head section as a delegate. Its body runs when the layout renders that
			// section, not at this point in ExecuteAsync.
			DefineSection("Head", async() => {
				WriteLiteral("\r\n");
#nullable restore
#line 7 "D:\guardian-repo2\Guardian\GuardianWebCore\Views\Reports\Index.cshtml"
      
        // This test and the one below check the same flag with opposite sense. With a true or
        // false value exactly one of the two script sets is written.
        if (!ViewBag.useDebug)
        {

#line default
#line hidden
#nullable disable
				WriteLiteral("        <script");
				// Opens a src attribute that receives one value before EndWriteAttribute closes
				// it. The two calls must stay paired.
				BeginWriteAttribute("src", " src=\"", 194, "\"", 240, 1);
#nullable restore
#line 10 "D:\guardian-repo2\Guardian\GuardianWebCore\Views\Reports\Index.cshtml"
// Url.Content resolves the leading "~/" against the application's base path, so the script is
// found even when the site runs under a sub-path.
WriteAttributeValue("", 200, Url.Content("~/scripts/guardian-da.js"), 200, 40, false);

#line default
#line hidden
#nullable disable
				EndWriteAttribute();
				// The stylesheet link gets the id MainCssLink, so client code can find it by id.
				WriteLiteral("></script>\r\n        <link id=\"MainCssLink\"");
				BeginWriteAttribute("href", " href=\"", 283, "\"", 324, 1);
#nullable restore
#line 11 "D:\guardian-repo2\Guardian\GuardianWebCore\Views\Reports\Index.cshtml"
WriteAttributeValue("", 290, Url.Content("~/css/guardian.css"), 290, 34, false);

#line default
#line hidden
#nullable disable
				EndWriteAttribute();
				WriteLiteral(" rel=\"stylesheet\" />\r\n");
#nullable restore
#line 12 "D:\guardian-repo2\Guardian\GuardianWebCore\Views\Reports\Index.cshtml"
        }

#line default
#line hidden
#nullable disable
#nullable restore
#line 14 "D:\guardian-repo2\Guardian\GuardianWebCore\Views\Reports\Index.cshtml"
        // Debug branch: loads a script bundle from an absolute URL, which Url.Content returns
        // unchanged because it has no "~" prefix. No stylesheet link is written in this branch.
        if (ViewBag.useDebug)
        {

#line default
#line hidden
#nullable disable
				WriteLiteral("        <script");
				BeginWriteAttribute("src", " src=\"", 404, "\"", 468, 1);
#nullable restore
#line 17 "D:\guardian-repo2\Guardian\GuardianWebCore\Views\Reports\Index.cshtml"
WriteAttributeValue("", 410, Url.Content("https://localhost:3000/static/js/bundle.js"), 410, 58, false);

#line default
#line hidden
#nullable disable
				EndWriteAttribute();
				WriteLiteral("></script>\r\n");
#nullable restore
#line 18 "D:\guardian-repo2\Guardian\GuardianWebCore\Views\Reports\Index.cshtml"
        }

#line default
#line hidden
#nullable disable
			}
			);
#nullable restore
#line 21 "D:\guardian-repo2\Guardian\GuardianWebCore\Views\Reports\Index.cshtml"
  
    // ViewBag is shared with the layout for the same request, so the title set here is visible to
    // it.
    ViewBag.Title = "Rapporter";

#line default
#line hidden
#nullable disable
			// Opens the left-hand settings panel. The caseworker drop-down is written inside the
			// pickuserdropdown div.
			WriteLiteral("\r\n<div class=\"row\">\r\n    <div class=\"col-sm-4\">\r\n        <div class=\"panel\">\r\n            <div class=\"panel-heading\">\r\n                Indstillinger\r\n            </div>\r\n            <div class=\"panel-body\">\r\n                <div class=\"form-group\">\r\n                    <label for=\"exampleInputEmail1\">Sagsbehandler</label>\r\n                    <div class=\"pickuserdropdown\">\r\n");
#nullable restore
#line 32 "D:\guardian-repo2\Guardian\GuardianWebCore\Views\Reports\Index.cshtml"
                          
                            // Precondition: the controller must store an IEnumerable<OtherUser> in
                            // ViewBag.OtherUsersList. The as cast yields null for any other type,
                            // and the next lines call Select on the result.
                            var otherUserList = ViewBag.OtherUsersList as IEnumerable<OtherUser>;

                            //add shown name if there are any duplicate user names.
                            var shownNames = otherUserList.Select(li => li.ShownName);
                            // The query is enumerated twice, once in full and once distinct.
                            // Example: shown names "X", "X", "Y" give 3 against 2, so
                            // hasDuplicateNames is true.
                            var hasDuplicateNames = shownNames.Count() != shownNames.Distinct().Count();

                        

#line default
#line hidden
#nullable disable
				WriteLiteral("\r\n                        ");
#nullable restore
#line 40 "D:\guardian-repo2\Guardian\GuardianWebCore\Views\Reports\Index.cshtml"
                   // Named "userpicker", the id the script reads. With duplicate shown names each
                   // entry reads "ShownName - UserName", or just the user name when the shown name
                   // is blank. For example, two users shown as "X" with user names "u1" and "u2"
                   // become "X - u1" and "X - u2". Without duplicates only the shown name appears.
                   // The value is always the user name, the entry matching ViewBag.User.Username
                   // is preselected, and the list is sorted by text.
                   Write(Html.DropDownList("userpicker", otherUserList.Select(item => new SelectListItem { Text = hasDuplicateNames ? (string.IsNullOrWhiteSpace(item.ShownName) ? "" : item.ShownName + " - ") + item.UserName : item.ShownName , Value = item.UserName, Selected = (ViewBag.User.Username == item.UserName)}).OrderBy(x => x.Text).ToList(), new { @class="form-control", width="100%", onchange = "onOtherUserChange()" }));

#line default
#line hidden
#nullable disable
				// Help text under the picker: reports can be fetched for yourself or for another
				// caseworker.
				WriteLiteral(@"
                        <small class=""form-text text-muted"">Du kan enten hente rapporter for dig selv eller en anden sagsbehandler.</small>
                    </div>
                </div>
                <div class=""form-group"">
");
#nullable restore
#line 47 "D:\guardian-repo2\Guardian\GuardianWebCore\Views\Reports\Index.cshtml"
                          
                            // Builds the activity type options, then inserts "Alle" with value
                            // "All" at index 0. That entry is selected when no activity type is
                            // chosen or the choice is "All", so the top entry is the default.
                            List<SelectListItem> activityTypeItems = new List<SelectListItem>();

                            // ViewBag.ActivityTypeList must hold items with an ActivityType
                            // member; because it is dynamic, a missing member fails only at render
                            // time.
                            foreach (var item in ViewBag.ActivityTypeList)
                            {
                                // Text and value are the same string, and an item is selected when
                                // it equals ViewBag.SelectedActivityType exactly.
                                activityTypeItems.Add(new SelectListItem
                                {
                                    Text = item.ActivityType,
                                    Value = item.ActivityType,
                                    Selected = ViewBag.SelectedActivityType == item.ActivityType
                                });
                            }

                            //Add "All" the top.
                            activityTypeItems.Insert(0,
                                        new SelectListItem { Text = "Alle", Value = "All", Selected = (string.IsNullOrEmpty(ViewBag.SelectedActivityType) || ViewBag.SelectedActivityType == "All") }
                                        );

                        

#line default
#line hidden
#nullable disable
				WriteLiteral("                    <label for=\"ActivityType\">Aktivitetstype</label>\r\n                    ");
#nullable restore
#line 68 "D:\guardian-repo2\Guardian\GuardianWebCore\Views\Reports\Index.cshtml"
               // Named "ActivityType", the id the script reads. Any change calls onParamsChange,
               // which reloads the page with all current settings.
               Write(Html.DropDownList("ActivityType", activityTypeItems, new { @class = "form-control", width= "100%", onchange = "onParamsChange()" }));

#line default
#line hidden
#nullable disable
				WriteLiteral("\r\n                </div>\r\n                <div class=\"form-group\">\r\n");
#nullable restore
#line 71 "D:\guardian-repo2\Guardian\GuardianWebCore\Views\Reports\Index.cshtml"
                          
                            // Same pattern as the activity types, except the category list holds
                            // plain values used directly as text and value. "Alle"/"All" is
                            // inserted at the top and selected when ViewBag.SelectedCategoryCode
                            // is empty or "All".
                            List<SelectListItem> categoryCodeItems = new List<SelectListItem>();

                            // Each entry of ViewBag.CategoryCodeList is used as-is for both the
                            // text and the value.
                            foreach (var item in ViewBag.CategoryCodeList)
                            {
                                categoryCodeItems.Add(new SelectListItem
                                {
                                    Text = item,
                                    Value = item,
                                    Selected = ViewBag.SelectedCategoryCode == item
                                });
                            }

                            //Add "All" the top.
                            categoryCodeItems.Insert(0,
                                    new SelectListItem { Text = "Alle", Value = "All", Selected = (string.IsNullOrEmpty(ViewBag.SelectedCategoryCode) || ViewBag.SelectedCategoryCode == "All") }
                                    );

                        

#line default
#line hidden
#nullable disable
				WriteLiteral("                    <label for=\"CategoryCode\">Kategori</label>\r\n                    ");
#nullable restore
#line 92 "D:\guardian-repo2\Guardian\GuardianWebCore\Views\Reports\Index.cshtml"
               // Named "CategoryCode" for the script; a change reloads through onParamsChange.
               Write(Html.DropDownList("CategoryCode", categoryCodeItems, new { @class = "form-control", width = "100%", onchange = "onParamsChange()" }));

#line default
#line hidden
#nullable disable
				WriteLiteral("\r\n                </div>\r\n");
#nullable restore
#line 94 "D:\guardian-repo2\Guardian\GuardianWebCore\Views\Reports\Index.cshtml"

                    var mixedValue = @ReportIntervalEnum.Mixed.GetStringValue();
                    // One {ID, Name} pair per enum value, with ID the numeric value and Name from
                    // GetStringValue. Enum.GetValues lists a value once per member name, so
                    // Distinct collapses members that share a number.
                    var reportIntervalItemList = Enum.GetValues(typeof(ReportIntervalEnum)).Cast<ReportIntervalEnum>().Distinct().Select(s => new { ID = (int)s, Name = s.GetStringValue() });
                    var ddlTotalReportInterval = new SelectList(reportIntervalItemList, "ID", "Name");
                    // Leaves out the entry whose display name is exactly "Mixed". The filter
                    // compares the string from GetStringValue, not the enum member.
                    var ddlReportIntervalIntervalToUse = new SelectList(reportIntervalItemList.Where(x => x.Name != "Mixed").ToList(), "ID", "Name");
                    // The list returned by LanguageHelper.TranslateReportIntervalEnum, called with
                    // LanguageTypes.English, is what the drop-down shows.
                    SelectList useddl = GuardianWebCore.Providers.LanguageHelper.TranslateReportIntervalEnum(ddlReportIntervalIntervalToUse, UMS.Common.LanguageTypes.English);
                

#line default
#line hidden
#nullable disable
				WriteLiteral("                <div class=\"form-group\">\r\n                    <label for=\"ReportInterval\">Rapportinterval</label>\r\n                    ");
#nullable restore
#line 101 "D:\guardian-repo2\Guardian\GuardianWebCore\Views\Reports\Index.cshtml"
               // Option values are the numeric enum IDs as text. onReportIntervalChange compares
               // the chosen value with numbers written into the script further down.
               Write(Html.DropDownList("ReportInterval", useddl, new { @class = "form-control", width = "100%", onchange = "onReportIntervalChange()" }));

#line default
#line hidden
#nullable disable
				// The custom-range block starts hidden with display:none. Only the script shows
				// it, when the Custom interval is chosen.
				WriteLiteral("\r\n                </div>\r\n                <div class=\"form-group\" id=\"dvCustomInterval\" style=\"display:none; padding-left: 0;\">\r\n                    <div class=\"col-xs-12 col-sm-5\" style=\"padding-left: 0;\">\r\n                        <label for=\"userpicker\">Fra dato </label>\r\n                        ");
				// Opens a tag helper scope for the first kendo-datepicker. The callback supplies
				// its child content, which is only whitespace, and the string argument is a unique
				// id for this element.
				__tagHelperExecutionContext = __tagHelperScopeManager.Begin("kendo-datepicker", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "a25cc4264f4727b6d1e5c3d78b042fb38c6f0787a7ebe1526a1b5e5d84297efd15221", async() => {
					WriteLiteral("\r\n                        ");
				}
				);
				// A fresh picker instance is added to the context so the runner executes it.
				__Kendo_Mvc_TagHelpers_DatePickerTagHelper = CreateTagHelper<global::Kendo.Mvc.TagHelpers.DatePickerTagHelper>();
				__tagHelperExecutionContext.Add(__Kendo_Mvc_TagHelpers_DatePickerTagHelper);
				#pragma warning restore 0169
				// Each bound property is set on the picker and also recorded on the context as an
				// attribute, so both the helper and the output see it.
				__Kendo_Mvc_TagHelpers_DatePickerTagHelper.Name = (string)__tagHelperAttribute_0.Value;
				__tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_0);
				// Text written until EndWriteTagHelperAttribute is captured into a string instead
				// of the page, here the culture name.
				BeginWriteTagHelperAttribute();
#nullable restore
#line 105 "D:\guardian-repo2\Guardian\GuardianWebCore\Views\Reports\Index.cshtml"
WriteLiteral(culture.ToString());

#line default
#line hidden
#nullable disable
				__tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
				// The captured culture string becomes the picker's Culture.
				__Kendo_Mvc_TagHelpers_DatePickerTagHelper.Culture = __tagHelperStringValueBuffer;
				__tagHelperExecutionContext.AddTagHelperAttribute("culture", __Kendo_Mvc_TagHelpers_DatePickerTagHelper.Culture, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
				// Start and Depth are both Month: the calendar opens on a month's days and a
				// selection is a single day.
				__Kendo_Mvc_TagHelpers_DatePickerTagHelper.Start = global::Kendo.Mvc.UI.CalendarView.Month;
				__tagHelperExecutionContext.AddTagHelperAttribute("start", __Kendo_Mvc_TagHelpers_DatePickerTagHelper.Start, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
				__Kendo_Mvc_TagHelpers_DatePickerTagHelper.Depth = global::Kendo.Mvc.UI.CalendarView.Month;
				__tagHelperExecutionContext.AddTagHelperAttribute("depth", __Kendo_Mvc_TagHelpers_DatePickerTagHelper.Depth, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
				__Kendo_Mvc_TagHelpers_DatePickerTagHelper.Format = (string)__tagHelperAttribute_1.Value;
				__tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_1);
				// Allowed range runs from ten years before the server's current date up to that
				// date, so future dates cannot be picked.
				__Kendo_Mvc_TagHelpers_DatePickerTagHelper.Min = DateTime.Today.AddYears(-10);
				__tagHelperExecutionContext.AddTagHelperAttribute("min", __Kendo_Mvc_TagHelpers_DatePickerTagHelper.Min, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
				__Kendo_Mvc_TagHelpers_DatePickerTagHelper.Max = DateTime.Today;
				__tagHelperExecutionContext.AddTagHelperAttribute("max", __Kendo_Mvc_TagHelpers_DatePickerTagHelper.Max, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
				// The title is passed through as a plain HTML attribute, not read by the picker.
				__tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_2);
				// Runs the picker; when it leaves the content untouched, SetOutputContentAsync
				// fills it from the child-content callback.
				await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
				if (!__tagHelperExecutionContext.Output.IsContentModified)
				{
					await __tagHelperExecutionContext.SetOutputContentAsync();
				}
#nullable restore
#line 105 "D:\guardian-repo2\Guardian\GuardianWebCore\Views\Reports\Index.cshtml"
// Writes the finished picker element into the page.
Write(__tagHelperExecutionContext.Output);

#line default
#line hidden
#nullable disable
				// Closes the scope opened by Begin and restores the enclosing context; each Begin
				// needs exactly one End.
				__tagHelperExecutionContext = __tagHelperScopeManager.End();
				WriteLiteral("\r\n                    </div>\r\n                    <div class=\"col-xs-12 col-sm-5\" style=\"padding-left: 0;\">\r\n                        <label for=\"userpicker\">Til dato </label>\r\n                        ");
				// Second picker for the end date.
				__tagHelperExecutionContext = __tagHelperScopeManager.Begin("kendo-datepicker", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "a25cc4264f4727b6d1e5c3d78b042fb38c6f0787a7ebe1526a1b5e5d84297efd19371", async() => {
					WriteLiteral("\r\n                        ");
				}
				);
				__Kendo_Mvc_TagHelpers_DatePickerTagHelper = CreateTagHelper<global::Kendo.Mvc.TagHelpers.DatePickerTagHelper>();
				__tagHelperExecutionContext.Add(__Kendo_Mvc_TagHelpers_DatePickerTagHelper);
				#pragma warning restore 0169
				// Same settings as the first picker; only the name and the title differ, so a
				// change to the range, format or culture must be made in both blocks.
				__Kendo_Mvc_TagHelpers_DatePickerTagHelper.Name = (string)__tagHelperAttribute_3.Value;
				__tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_3);
				BeginWriteTagHelperAttribute();
#nullable restore
#line 116 "D:\guardian-repo2\Guardian\GuardianWebCore\Views\Reports\Index.cshtml"
WriteLiteral(culture.ToString());

#line default
#line hidden
#nullable disable
				__tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
				__Kendo_Mvc_TagHelpers_DatePickerTagHelper.Culture = __tagHelperStringValueBuffer;
				__tagHelperExecutionContext.AddTagHelperAttribute("culture", __Kendo_Mvc_TagHelpers_DatePickerTagHelper.Culture, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
				__Kendo_Mvc_TagHelpers_DatePickerTagHelper.Start = global::Kendo.Mvc.UI.CalendarView.Month;
				__tagHelperExecutionContext.AddTagHelperAttribute("start", __Kendo_Mvc_TagHelpers_DatePickerTagHelper.Start, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
				__Kendo_Mvc_TagHelpers_DatePickerTagHelper.Depth = global::Kendo.Mvc.UI.CalendarView.Month;
				__tagHelperExecutionContext.AddTagHelperAttribute("depth", __Kendo_Mvc_TagHelpers_DatePickerTagHelper.Depth, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
				__Kendo_Mvc_TagHelpers_DatePickerTagHelper.Format = (string)__tagHelperAttribute_1.Value;
				__tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_1);
				__Kendo_Mvc_TagHelpers_DatePickerTagHelper.Min = DateTime.Today.AddYears(-10);
				__tagHelperExecutionContext.AddTagHelperAttribute("min", __Kendo_Mvc_TagHelpers_DatePickerTagHelper.Min, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
				__Kendo_Mvc_TagHelpers_DatePickerTagHelper.Max = DateTime.Today;
				__tagHelperExecutionContext.AddTagHelperAttribute("max", __Kendo_Mvc_TagHelpers_DatePickerTagHelper.Max, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
				__tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_4);
				await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
				if (!__tagHelperExecutionContext.Output.IsContentModified)
				{
					await __tagHelperExecutionContext.SetOutputContentAsync();
				}
#nullable restore
#line 116 "D:\guardian-repo2\Guardian\GuardianWebCore\Views\Reports\Index.cshtml"
Write(__tagHelperExecutionContext.Output);

#line default
#line hidden
#nullable disable
				__tagHelperExecutionContext = __tagHelperScopeManager.End();
				// The "Hent" button calls onParamsChange, the only way to reload with custom
				// dates, since choosing Custom just shows the fields. The middle panel's button
				// calls downloadMonthPdfFile.
				WriteLiteral("\r\n                    </div>\r\n                    <div class=\"col-xs-12 col-sm-2\" style=\"padding-left: 0;\">\r\n                        <label for=\"userpicker\">&nbsp; </label>\r\n                        <button class=\"btn btn-default\" value=\"Hent\" onclick=\"onParamsChange()\">Hent</button>\r\n                    </div>\r\n                </div>\r\n            </div>\r\n        </div>\r\n    </div>\r\n    <div class=\"col-sm-4\">\r\n        <div class=\"panel\">\r\n            <div class=\"panel-heading\">\r\n                Månedsrapporter\r\n            </div>\r\n            <div class=\"panel-body\">\r\n                <p>\r\n                    Når du henter månedsrapporter downloader du en zip fil.<br />\r\n                    I filen er der en rapport per kursist, som er tilknyttet den valgte sagsbehandler.<br />\r\n                    Hver rapport er en pdf til med kursistens CPR nummer som fil navn.<br />\r\n                    Der viser tilbudte lektioner, fravær og fraværsårsager pr. dag i den valgte måned.<br />\r\n                    Hver dag med");
				// Third panel, for students unenrolled within the last three months; its button
				// calls downloadMonthInactivePdfFile.
				WriteLiteral(" fuldt fravær er fremhævet med rød.<br />\r\n                    <br />\r\n                </p>\r\n                <button onClick=\"downloadMonthPdfFile()\" class=\"btn btn-default btn-sm\" style=\"color:black;\">\r\n                    <i class=\"bi bi-filetype-pdf\"></i> Hent månedsrapporter som pdf filer\r\n                </button>\r\n            </div>\r\n        </div>\r\n    </div>\r\n    <div class=\"col-sm-4\">\r\n        <div class=\"panel\">\r\n            <div class=\"panel-heading\">\r\n                Månedsrapporter - Udmeldte kursister\r\n            </div>\r\n            <div class=\"panel-body\">\r\n                <p>\r\n                    En liste over alle kursister, som er udmeldte inden for de sidste 3 måneder, med oversigt over deres fravær i det valgte tidsinterval.<br />\r\n                    <br />\r\n                </p>\r\n                <button onClick=\"downloadMonthInactivePdfFile()\" class=\"btn btn-info btn-sm\" style=\"color:black;\">\r\n                    <i class=\"bi bi-filetype-pdf\"></i> Hent månedsrapporter for udmeldte kursis");
				// kendo.culture gets the same culture name as the pickers, so client-side parsing
				// and formatting match them.
				WriteLiteral("ter som pdf filer\r\n                </button>\r\n            </div>\r\n        </div>\r\n    </div>\r\n</div>\r\n\r\n<script>\r\n    //set the Kendo UI culture\r\n    kendo.culture(\"");
#nullable restore
#line 203 "D:\guardian-repo2\Guardian\GuardianWebCore\Views\Reports\Index.cshtml"
              Write(culture);

#line default
#line hidden
#nullable disable
				// Reads every control by id and opens the PDF download in a new tab, so the
				// settings page stays open.
				WriteLiteral("\");\r\n\r\n    function downloadMonthPdfFile() {\r\n        var otherUser = document.getElementById(\"userpicker\").value;\r\n        var activityType = document.getElementById(\"ActivityType\").value;\r\n        var categoryCode = document.getElementById(\"CategoryCode\").value;\r\n        var reportInterval = document.getElementById(\"ReportInterval\").value;\r\n        var fromDate = document.getElementById(\"fromDate\").value;\r\n        var toDate = document.getElementById(\"toDate\").value;\r\n        var activityType = document.getElementById(\"ActivityType\").value;\r\n        var baseUrl = \"");
#nullable restore
#line 213 "D:\guardian-repo2\Guardian\GuardianWebCore\Views\Reports\Index.cshtml"
                  // The action URL carries the username from ViewBag.User.Username as its query
                  // value, and the script appends the remaining parameters with "&".
                  Write(Url.Action("DownloadMonthPdf", new { username = ViewBag.User.Username }));

#line default
#line hidden
#nullable disable
				// Dates are sent as the text shown in the picker inputs.
				WriteLiteral("\" + \"&activityType=\" + activityType + \"&categoryCode=\" + categoryCode + \"&reportInterval=\" + reportInterval\r\n            + \"&fromDate=\" + fromDate + \"&toDate=\" + toDate;\r\n\r\n        window.open(baseUrl, \"_blank\");\r\n    }\r\n\r\n    function downloadMonthInactivePdfFile() {\r\n        var activityType = document.getElementById(\"ActivityType\").value;\r\n        var categoryCode = document.getElementById(\"CategoryCode\").value;\r\n        var reportInterval = document.getElementById(\"ReportInterval\").value;\r\n        var fromDate = document.getElementById(\"fromDate\").value;\r\n        var toDate = document.getElementById(\"toDate\").value;\r\n        var activityType = document.getElementById(\"ActivityType\").value;\r\n        var baseUrl = \"");
#nullable restore
#line 225 "D:\guardian-repo2\Guardian\GuardianWebCore\Views\Reports\Index.cshtml"
                  // Uses the same action as the monthly download.
                  Write(Url.Action("DownloadMonthPdf", new { username = ViewBag.User.Username }));

#line default
#line hidden
#nullable disable
				// The only difference from the monthly download is the trailing OnlyActive=False.
				// onOtherUserSelect takes the user name from a selected data item and reloads
				// Index, logging "Error" when the event has no item.
				WriteLiteral("\" + \"&activityType=\" + activityType + \"&categoryCode=\" + categoryCode + \"&reportInterval=\" + reportInterval\r\n            + \"&fromDate=\" + fromDate + \"&toDate=\" + toDate + \"&OnlyActive=False\";\r\n\r\n        window.open(baseUrl, \"_blank\");\r\n    }\r\n\r\n    function onOtherUserSelect(e) {\r\n        if (e.item) {\r\n            var dataItem = this.dataItem(e.item);\r\n            var otherUserName = dataItem.UserName;\r\n            var activityType = document.getElementById(\"ActivityType\").value;\r\n            var categoryCode = document.getElementById(\"CategoryCode\").value;\r\n            var reportInterval = document.getElementById(\"ReportInterval\").value;\r\n            var fromDate = document.getElementById(\"fromDate\").value;\r\n            var toDate = document.getElementById(\"toDate\").value;\r\n            var url = \"");
#nullable restore
#line 237 "D:\guardian-repo2\Guardian\GuardianWebCore\Views\Reports\Index.cshtml"
                 // Relative URL of the Reports Index action; the script appends the query string
                 // to it.
                 Write(Url.Action("Index", "Reports"));

#line default
#line hidden
#nullable disable
				// onOtherUserChange, wired to the caseworker drop-down, always sends
				// otherUserName, unlike onParamsChange.
				WriteLiteral("\" + \"?otherUserName=\" + otherUserName + \"&activityType=\" + activityType + \"&categoryCode=\" + categoryCode + \"&reportInterval=\" + reportInterval\r\n                + \"&fromDate=\" + fromDate + \"&toDate=\" + toDate;\r\n            window.location = url;\r\n\r\n        } else {\r\n            console.log(\"Error\");\r\n        }\r\n    }\r\n\r\n    function onOtherUserChange() {\r\n        var otherUser = document.getElementById(\"userpicker\").value;\r\n        var activityType = document.getElementById(\"ActivityType\").value;\r\n        var categoryCode = document.getElementById(\"CategoryCode\").value;\r\n        var reportInterval = document.getElementById(\"ReportInterval\").value;\r\n        var fromDate = document.getElementById(\"fromDate\").value;\r\n        var toDate = document.getElementById(\"toDate\").value;\r\n        var url = \"");
#nullable restore
#line 251 "D:\guardian-repo2\Guardian\GuardianWebCore\Views\Reports\Index.cshtml"
         Write(Url.Action("Index", "Reports"));

#line default
#line hidden
#nullable disable
				// Custom shows the date fields without reloading and waits for "Hent"; every other
				// interval reloads at once.
				WriteLiteral("\" + \"?otherUserName=\" + otherUser + \"&activityType=\" + activityType +\r\n        \"&categoryCode=\" + categoryCode + \"&reportInterval=\" + reportInterval\r\n            + \"&fromDate=\" + fromDate + \"&toDate=\" + toDate;\r\n        window.location = url;\r\n    }\r\n\r\n    function onReportIntervalChange() {\r\n        var reportInterval = document.getElementById(\"ReportInterval\").value;\r\n        if (reportInterval == \"");
#nullable restore
#line 259 "D:\guardian-repo2\Guardian\GuardianWebCore\Views\Reports\Index.cshtml"
                         // Writes the enum's integer so the script compares text with text. For
                         // example, if Custom were N, the test reads reportInterval == "N".
                         Write(Convert.ToInt32(ReportIntervalEnum.Custom));

#line default
#line hidden
#nullable disable
				WriteLiteral("\" || reportInterval == \"");
#nullable restore
#line 259 "D:\guardian-repo2\Guardian\GuardianWebCore\Views\Reports\Index.cshtml"
                                                                    // For this value the inner else also calls
                                                                    // onParamsChange, so it reloads like any value other
                                                                    // than Custom.
                                                                    Write(Convert.ToInt32(ReportIntervalEnum.CurrentYearFirstWeeksSchoolPeriode));

#line default
#line hidden
#nullable disable
				WriteLiteral("\") {\r\n            if (reportInterval == \"");
#nullable restore
#line 260 "D:\guardian-repo2\Guardian\GuardianWebCore\Views\Reports\Index.cshtml"
                             Write(Convert.ToInt32(ReportIntervalEnum.Custom));

#line default
#line hidden
#nullable disable
				// onParamsChange builds the Index URL from the activity type, category, interval
				// and both dates; otherUserName is added later only under conditions.
				WriteLiteral("\")\r\n                $(\'#dvCustomInterval\').show();\r\n            else\r\n                onParamsChange();\r\n        }\r\n        else\r\n            onParamsChange();\r\n    }\r\n\r\n    function onParamsChange() {\r\n        var otherUserName = document.getElementById(\"userpicker\").value;\r\n        var activityType = document.getElementById(\"ActivityType\").value;\r\n        var categoryCode = document.getElementById(\"CategoryCode\").value;\r\n        var reportInterval = document.getElementById(\"ReportInterval\").value;\r\n        var fromDate = document.getElementById(\"fromDate\").value;\r\n        var toDate = document.getElementById(\"toDate\").value;\r\n        var url = \"");
#nullable restore
#line 275 "D:\guardian-repo2\Guardian\GuardianWebCore\Views\Reports\Index.cshtml"
         Write(Url.Action("Index", "Reports"));

#line default
#line hidden
#nullable disable
				// The URL so far starts with "?activityType=", so later additions begin with "&".
				WriteLiteral("\" + \"?activityType=\" + activityType + \"&categoryCode=\" + categoryCode + \"&reportInterval=\" + reportInterval\r\n            + \"&fromDate=\" + fromDate + \"&toDate=\" + toDate;\r\n\r\n");
#nullable restore
#line 277 "D:\guardian-repo2\Guardian\GuardianWebCore\Views\Reports\Index.cshtml"
          

            // The server value becomes an empty string when ViewBag.OriginalUser is null, so the
            // script always receives a string.
            var originalUser = "";
            if (ViewBag.OriginalUser != null)
            {
                originalUser = ViewBag.OriginalUser.Username;
            }
        

#line default
#line hidden
#nullable disable
				WriteLiteral("\r\n        var originalUser = \'");
#nullable restore
#line 285 "D:\guardian-repo2\Guardian\GuardianWebCore\Views\Reports\Index.cshtml"
                       // The server-side user name is written inside a single-quoted script
                       // string.
                       Write(originalUser);

#line default
#line hidden
#nullable disable
				// otherUserName is appended only when the picker exists, has a non-empty value and
				// differs from originalUser. For example, with originalUser "u1", choosing "u2"
				// adds "&otherUserName=u2", while choosing "u1" adds nothing.
				WriteLiteral(@"';
        var otherUserNameElement = document.getElementById(""userpicker"");

        if (otherUserNameElement) {
            var otherUserName = document.getElementById(""userpicker"").value;
            if (otherUserName !== '') {
                if (originalUser !== otherUserName) {
                    url += ""&otherUserName="" + otherUserName;
                }
            }
        }

        window.location = url;
    }

    $(document).ready(function () {
        document.getElementById(""fromDate"").value = """);
#nullable restore
#line 300 "D:\guardian-repo2\Guardian\GuardianWebCore\Views\Reports\Index.cshtml"
                                                // After the page loads, both date inputs are
                                                // overwritten with the interval text the server put
                                                // in ViewBag, so a reload shows the range the server
                                                // used.
                                                Write(ViewBag.IntervalFromDate);

#line default
#line hidden
#nullable disable
				WriteLiteral("\";\r\n        document.getElementById(\"toDate\").value = \"");
#nullable restore
#line 301 "D:\guardian-repo2\Guardian\GuardianWebCore\Views\Reports\Index.cshtml"
                                              // The end date is filled the same way from
                                              // ViewBag.IntervalToDate.
                                              Write(ViewBag.IntervalToDate);

#line default
#line hidden
#nullable disable
				// Closes the ready handler and the inline script.
				WriteLiteral("\";\r\n    });\r\n</script>");
		}
		#pragma warning restore 1998
		[global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
		public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
		/// <summary>
		/// Injected URL helper, used for the script and stylesheet paths and the Index and
		/// DownloadMonthPdf links.
		/// </summary>
		[global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
		public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
		[global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
		public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
		[global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
		public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
		/// <summary>
		/// Injected HTML helper, used to write the four drop-down lists.
		/// </summary>
		[global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
		public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<dynamic> Html { get; private set; } = default!;
	}
}
#pragma warning restore 1591
