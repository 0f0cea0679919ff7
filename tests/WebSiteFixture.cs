// Test fixture: the web site (002) as it starts, against the SQL Server stand-in loaded with the schema and
// Database/SampleData.sql (the user "admin" with the password "guardian"). UserManagement.ini beside the tests
// points the site at the stand-in, as the ini beside the program does.
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using GuardianWebCore.Providers;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Caching.Memory;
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
            ClearSiteCaches();
            Factory = new WebApplicationFactory<Program>();
        }

        /// <summary>
        /// The site keeps its look-ups (activity types, students, PAP users) in static caches for minutes, as one site
        /// per process does; each site here has a database of its own.
        /// </summary>
        private static void ClearSiteCaches()
        {
            foreach (var field in typeof(Program).Assembly.GetTypes().SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)))
            {
                if (field.FieldType.IsGenericType && field.FieldType.GetGenericTypeDefinition() == typeof(SimpleMemoryCache<>))
                {
                    ((MemoryCache)field.FieldType.GetField("_cache", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(field.GetValue(null))).Clear();
                }
            }
            typeof(UserProvider).GetField("_lastUpdate", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, DateTime.MinValue);
        }

        public HttpClient NewClient() => Factory.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });

        /// <summary>A client logged in as the sample data's admin.</summary>
        public async Task<HttpClient> AdminClientAsync()
        {
            var client = NewClient();
            await LoginAsync(client, "admin", "guardian");
            return client;
        }

        /// <summary>A client logged in as a new user, not an admin and connected to no student.</summary>
        public async Task<HttpClient> OutsiderClientAsync(string userName)
        {
            var keyAndSalt = GuardianWebCore.Utils.OldPasswordUtil.GenerateKeyAndSalt("pw");
            Sql.Execute("INSERT INTO PAP_Users (UserName, IsAdmin, rfKey, rfSalt) VALUES (@p0, 0, @p1, @p2)", userName, keyAndSalt.key, keyAndSalt.salt);
            var client = NewClient();
            await LoginAsync(client, userName, "pw");
            return client;
        }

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
