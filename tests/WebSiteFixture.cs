// Test fixture: the web site (002) as it starts, against the SQL Server stand-in loaded with the schema and
// Database/SampleData.sql (the user "admin" with the password "guardian"). UserManagement.ini beside the tests
// points the site at the stand-in, as the ini beside the program does.
using System.Net;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Mvc.Testing;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EnterpriseApplications.Tests
{
    public sealed class WebSiteFixture : IDisposable
    {
        public SqlServerFixture Sql { get; } = new();
        public WebApplicationFactory<Program> Factory { get; }

        public WebSiteFixture()
        {
            File.WriteAllLines(Path.Combine(AppContext.BaseDirectory, "UserManagement.ini"),
                [$"SQLServer = {Sql.Server}", $"DatabaseName = {Sql.Database}", $"SQLUser = {Sql.User}", $"SQLPassword = {Sql.Password}", "Version = 0"]);
            foreach (var batch in Regex.Split(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Database", "SampleData.sql")), @"^GO\s*$", RegexOptions.Multiline))
            {
                if (batch.Trim().Length > 0) Sql.Execute(batch);
            }
            // The site's SMS sender is made once per process, from the SQL settings of the first site: each site here has its own database.
            GuardianWebCore.Providers.SQLFunctions.SQLServer = Sql.Server;
            GuardianWebCore.Providers.SQLFunctions.SQLServerDataBaseName = Sql.Database;
            GuardianWebCore.Providers.SQLFunctions.SQLServerUser = Sql.User;
            GuardianWebCore.Providers.SQLFunctions.SQLServerPassword = Sql.Password;
            GuardianWebCore.Providers.SMSProvider.SMS = new SMSFunctions.SMSFunctionsNew(Sql.Server, Sql.Database, Sql.User, Sql.Password, false, false, true);
            Factory = new WebApplicationFactory<Program>();
        }

        public HttpClient NewClient() => Factory.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });

        /// <summary>Posts the login form as a browser does; returns the answer.</summary>
        public static async Task<HttpResponseMessage> LoginAsync(HttpClient client, string username, string password)
        {
            var page = await client.GetStringAsync("/Account/Login");
            var token = Regex.Match(page, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
            return await client.PostAsync("/Account/Login", new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["username"] = username, ["password"] = password, ["__RequestVerificationToken"] = token
            }));
        }

        public void Dispose()
        {
            Factory.Dispose();
            Sql.Dispose();
        }
    }
}
