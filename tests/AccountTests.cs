using System.Net;
using Xunit;

namespace EnterpriseApplications.Tests
{
    public class AccountTests : IClassFixture<WebSiteFixture>
    {
        private readonly WebSiteFixture site;

        public AccountTests(WebSiteFixture site) => this.site = site;

        [Fact]
        public async Task AUserLogsInWithTheStoredPasswordAndOut()
        {
            var client = site.NewClient();
            var home = await client.GetAsync("/");
            Assert.Equal(HttpStatusCode.Redirect, home.StatusCode);
            Assert.StartsWith("/Account/Login", home.Headers.Location.PathAndQuery);

            var login = await WebSiteFixture.LoginAsync(client, "admin", "guardian");
            Assert.Equal(HttpStatusCode.Redirect, login.StatusCode);
            Assert.Equal("/", login.Headers.Location.OriginalString);
            Assert.Contains(login.Headers.GetValues("Set-Cookie"), c => c.StartsWith("userCookie="));

            var logout = await client.GetAsync("/Account/Logout");
            Assert.Equal("/Account/Login", logout.Headers.Location.OriginalString);
            Assert.Equal(HttpStatusCode.Redirect, (await client.GetAsync("/")).StatusCode);
        }

        [Fact]
        public async Task AWrongPasswordIsRefused()
        {
            var client = site.NewClient();
            var login = await WebSiteFixture.LoginAsync(client, "admin", "Guardian");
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
