using GuardianWebCore;
using GuardianWebCore.Models;
using GuardianWebCore.Models.Settings;
using GuardianWebCore.Providers;
using Microsoft.AspNetCore.Authentication.Cookies;

var builder = WebApplication.CreateBuilder(args);
// Kendo's widgets read the members by their C# names.
builder.Services.AddControllersWithViews().AddJsonOptions(o => o.JsonSerializerOptions.PropertyNamingPolicy = null);
builder.Services.AddAuthentication(CookieAuthenticationDefaults.AuthenticationScheme)
    .AddCookie(o => { o.LoginPath = "/Account/Login"; o.LogoutPath = "/Account/Logout"; });

var app = builder.Build();

// UserManagement.ini beside the program names the SQL Server; the site's own SQL calls go through SQLFunctions.
var userManagement = new UserManagement.UserManagement();
await userManagement.Init();
Settings.UserManagement = userManagement;
SQLFunctions.SQLServer = userManagement.StudentsServer;
SQLFunctions.SQLServerDataBaseName = userManagement.StudentsServerDataBaseName;
SQLFunctions.SQLServerUser = userManagement.StudentsServerUser;
SQLFunctions.SQLServerPassword = userManagement.StudentsServerPassword;
SQLFunctions.SQLConnectionEncryption = userManagement.SQLConnectionEncryption;
SQLFunctions.SQLConnectionTrustServerCertificate = userManagement.SQLConnectionTrustServerCertificate;

Settings.WebSettings = await WebsiteSettings.LoadWebsiteSettings(app.Services.GetRequiredService<ILogger<WebsiteSettings>>());
Settings.AbsenceSettings = new AbsenceSettings();
await Settings.AbsenceSettings.Initialize();
await UserProvider.Initialize();
await SMSProvider.Init();
LanguageHelper.LoadWebTranslations(app.Logger);

app.UseExceptionHandler("/Error");
app.UseStatusCodePagesWithReExecute("/Error", "?ErrorMessage={0}");
// The pages, and the dates they send back, are written for the Danish culture.
app.UseRequestLocalization("da-DK");
app.UseStaticFiles();
app.UseRouting();
app.UseAuthentication();
app.UseAuthorization();
app.MapControllerRoute(name: "default", pattern: "{controller=Home}/{action=Index}/{id?}");
app.Run();

/// <summary>The program, for the tests' web host.</summary>
public partial class Program { }
