/*
 * Drives the web site's sign-in and page layout over HTTP through clients from one shared
 * WebSiteFixture. An anonymous request is sent to the login page. A correct login sets a cookie
 * and redirects home, and logging out ends that session. A wrong password shows the form again
 * with an error, and an unknown path gives a 404 error page. One test adds a non-admin user to the
 * fixture's database, and that row stays for the rest of the class.
 */
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace EnterpriseApplications.Tests
{
    /// <summary>
    /// xUnit builds one WebSiteFixture for the whole class and hands the same instance to every
    /// test, so the database and site are shared between them.
    /// </summary>
    public class AccountTests : IClassFixture<WebSiteFixture>
    {
        private readonly WebSiteFixture site;

        public AccountTests(WebSiteFixture site) => this.site = site;

        [Fact]
        public async Task AUserLogsInWithTheStoredPasswordAndOut()
        {
            var client = site.NewClient();
            // The test reads the 302 itself, which shows that this client does not follow
            // redirects.
            var home = await client.GetAsync("/");
            Assert.Equal(HttpStatusCode.Redirect, home.StatusCode);
            // StartsWith lets a query string follow the login path.
            Assert.StartsWith("/Account/Login", home.Headers.Location.PathAndQuery);

            // The password is the one stored for the admin account. A successful login answers
            // with a redirect to the root rather than a page.
            var login = await WebSiteFixture.LoginAsync(client, "admin", "guardian");
            Assert.Equal(HttpStatusCode.Redirect, login.StatusCode);
            Assert.Equal("/", login.Headers.Location.OriginalString);
            Assert.Contains(login.Headers.GetValues("Set-Cookie"), c => c.StartsWith("userCookie="));

            var logout = await client.GetAsync("/Account/Logout");
            Assert.Equal("/Account/Login", logout.Headers.Location.OriginalString);
            // After logout the home page redirects again, so the session no longer lets the
            // request through.
            Assert.Equal(HttpStatusCode.Redirect, (await client.GetAsync("/")).StatusCode);
        }

        [Fact]
        public async Task TheLayoutLinksOnlyTheScreensTheUserMayUse()
        {
            // Without LanguageCenter: no day-to-day overview or reports; account administration for admins alone.
            site.Sql.Execute("INSERT INTO PAP_Users (UserName, IsAdmin, rfKey, rfSalt) SELECT 'karin', 0, rfKey, rfSalt FROM PAP_Users WHERE UserName = 'admin'");
            // The inserted user copies the admin's rfKey and rfSalt, so it signs in with the
            // admin's password while IsAdmin is 0.
            var admin = await site.AdminClientAsync();
            string adminPage = await admin.GetStringAsync("/");
            var other = site.NewClient();
            await WebSiteFixture.LoginAsync(other, "karin", "guardian");
            string otherPage = await other.GetStringAsync("/");

            Assert.All(new[] { adminPage, otherPage }, page => Assert.Contains("<a href=\"/\">Forside</a>", page));
            Assert.Contains("href=\"/AccountAdmin\"", adminPage);
            Assert.DoesNotContain("href=\"/AccountAdmin\"", otherPage);
            Assert.All(new[] { adminPage, otherPage }, page => Assert.DoesNotContain("href=\"/DayToDayOverview\"", page));
            Assert.All(new[] { adminPage, otherPage }, page => Assert.DoesNotContain("href=\"/Reports\"", page));
            // Fetching the first image the admin page references with the signed-in client shows
            // that the layout's image route answers 200.
            Assert.Equal(HttpStatusCode.OK, (await admin.GetAsync(Regex.Match(adminPage, "<img src=\"([^\"]+)\"").Groups[1].Value)).StatusCode);
        }

        [Fact]
        public async Task AWrongPasswordIsRefused()
        {
            var client = site.NewClient();
            // This password differs from the stored one only in the case of its first letter, so
            // the check is case-sensitive.
            var login = await WebSiteFixture.LoginAsync(client, "admin", "Guardian");
            // A refused login answers 200 with the form and its error text, not a redirect.
            Assert.Equal(HttpStatusCode.OK, login.StatusCode);
            Assert.Contains("Forkert brugernavn eller kodeord.", await login.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task AnUnknownAddressShowsTheErrorPage()
        {
            var page = await site.NewClient().GetAsync("/NoSuchPage");
            Assert.Equal(HttpStatusCode.NotFound, page.StatusCode);
            Assert.Contains("Fejlmeddelelse", await page.Content.ReadAsStringAsync());
        }
    }
}
