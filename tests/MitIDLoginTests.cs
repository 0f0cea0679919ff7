/*
 * Runs the site's MitID and MitID Erhverv login end to end against a local ScriveStandIn server.
 * The fixture starts that server on a free port and sets SCRIVE_BASE_URL to its root. The test
 * constructor seeds the Scrive settings and the admin user's two identities, and the fixture's
 * Seeded flag keeps that to once. StartAsync posts the login form with its anti-forgery token.
 * MitIDLoginAsync then takes the redirect to the server's page with a second client, posts the
 * chosen identity and replays the callback on the site's client. The tests cover a login, a
 * refusal, a cancel, the Erhverv identity lookup and settings changed in memory at run time.
 */
using System.Net;
using System.Text.RegularExpressions;
using GuardianWebCore;
using GuardianWebCore.Scrive;
using Xunit;

namespace EnterpriseApplications.Tests
{
    /// <summary>The Scrive eID stand-in on a free port of 127.0.0.1, and SCRIVE_BASE_URL pointing the web site at it.</summary>
    public sealed class ScriveStandInFixture : IDisposable
    {
        /// <summary>
        /// The same value is stored as the Scrive server's password in AdminServers and given to
        /// the ScriveStandIn server, so the site's requests carry the token the server expects.
        /// </summary>
        public const string Token = "scrive-test-token";
        /// <summary>
        /// Port 0 lets the server take any free port, and Server.Root then holds the address it
        /// actually got.
        /// </summary>
        public ScriveStandIn.Server Server { get; } = ScriveStandIn.Server.Start(0, Token);
        /// <summary>
        /// xUnit builds a new test class instance for each test but only one fixture for the class,
        /// so the flag lives here and the seeding INSERTs run once.
        /// </summary>
        public bool Seeded { get; set; }

        public ScriveStandInFixture() => Environment.SetEnvironmentVariable("SCRIVE_BASE_URL", Server.Root);

        public void Dispose()
        {
            // The variable is cleared before the server stops, so the environment no longer names
            // the root of a closed server.
            Environment.SetEnvironmentVariable("SCRIVE_BASE_URL", null);
            Server.Dispose();
        }
    }

    public class MitIDLoginTests : IClassFixture<WebSiteFixture>, IClassFixture<ScriveStandInFixture>
    {
        /// <summary>
        /// This is the admin's private identity, linked with LoginOption 1, and it is passed as the
        /// userId the Scrive page reports back.
        /// </summary>
        private static readonly Guid MitID = Guid.Parse("6f1c2d3e-4b5a-4c6d-8e7f-90a1b2c3d4e5");
        /// <summary>
        /// This is the business identity, linked with LoginOption 2, and it is the only identity
        /// the Erhverv path accepts.
        /// </summary>
        private static readonly Guid MitIDErhverv = Guid.Parse("0d9e8f7a-6b5c-4d3e-8f2a-1b0c9d8e7f6a");
        private readonly WebSiteFixture site;

        public MitIDLoginTests(WebSiteFixture site, ScriveStandInFixture scrive)
        {
            this.site = site;
            if (!scrive.Seeded)
            {
                // Before the site starts: its Scrive settings (token, MitID and MitID Erhverv allowed) and admin's two identities.
                site.Sql.Execute("INSERT INTO AdminServers (Description, Enviroment, Password) VALUES ('Scrive eID', 1, @p0)", ScriveStandInFixture.Token);
                // The row refers to AdminServers_ID 1, so it relies on the AdminServers row above
                // getting ID 1; the two 1 values enable MitID and MitID Erhverv.
                site.Sql.Execute("INSERT INTO ScriveSettings (AdminServers_ID, dkMitID, dkMitIDErhverv) VALUES (1, 1, 1)");
                site.Sql.Execute("UPDATE PAP_Settings SET ScriveSettings_ID = 1");
                // PAP_Users_ID 1 is the admin, and ExternalId holds the GUID that the site matches
                // against the identity returned from Scrive.
                site.Sql.Execute("INSERT INTO PAP_Users_LoginOptions (PAP_Users_ID, LoginOption, ExternalId) VALUES (1, 1, @p0)", MitID);
                site.Sql.Execute("INSERT INTO PAP_Users_LoginOptions (PAP_Users_ID, LoginOption, ExternalId) VALUES (1, 2, @p0)", MitIDErhverv);
                scrive.Seeded = true;
            }
        }

        /// <summary>Presses a MitID button on the login page; returns the site's answer (a redirect to Scrive when started).</summary>
        private static async Task<HttpResponseMessage> StartAsync(HttpClient client, bool employeeLogin)
        {
            var page = await client.GetStringAsync("/Account/Login");
            // The POST must carry the token from the page's hidden field. If the field is missing,
            // the failed match yields an empty string, not an exception.
            var token = Regex.Match(page, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
            // employeeLogin picks the MitID Erhverv button; bool.ToString gives "True" or "False",
            // which the form binding reads back.
            return await client.PostAsync("/Account/MitIDLogin", new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["employeeLogin"] = employeeLogin.ToString(), ["__RequestVerificationToken"] = token
            }));
        }

        /// <summary>Goes through MitID as a browser does: picks the identity on Scrive's page (or cancels) and comes back to the site.</summary>
        private static async Task<HttpResponseMessage> MitIDLoginAsync(HttpClient client, bool employeeLogin, string choice, Guid userId, bool business = false)
        {
            var start = await StartAsync(client, employeeLogin);
            // A start the site accepts answers 302, with Location pointing at the Scrive server's
            // page.
            Assert.Equal(HttpStatusCode.Redirect, start.StatusCode);
            // A separate client with redirects off plays the browser at Scrive, so the Location of
            // Scrive's answer can be read instead of followed.
            using var browser = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
            // choice is "login" or "cancel", and userId is the identity the server will report as
            // the one that signed in.
            var form = new Dictionary<string, string> { ["choice"] = choice, ["userId"] = userId.ToString(), ["identityName"] = "Ada Admin" };
            // "on" is the value a checked HTML checkbox posts.
            if (business) form["business"] = "on";
            var back = await browser.PostAsync(start.Headers.Location, new FormUrlEncodedContent(form));
            Assert.Equal(HttpStatusCode.Redirect, back.StatusCode);
            // Only the path and query go to the site's client, so the callback runs against that
            // client's own base address.
            Assert.Equal("/Account/ScriveLogin", back.Headers.Location.AbsolutePath);
            return await client.GetAsync(back.Headers.Location.PathAndQuery);
        }

        [Fact]
        public async Task TheUserLinkedToTheMitIDIdentityLogsIn()
        {
            var client = site.NewClient();
            var login = await MitIDLoginAsync(client, false, "login", MitID);
            Assert.Equal(HttpStatusCode.Redirect, login.StatusCode);
            // A success redirects to the site root and sets userCookie, and the GET that follows
            // shows the site accepts the session.
            Assert.Equal("/", login.Headers.Location.OriginalString);
            Assert.Contains(login.Headers.GetValues("Set-Cookie"), c => c.StartsWith("userCookie="));
            Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/")).StatusCode);
        }

        [Fact]
        public async Task AnUnknownIdentityIsRefused()
        {
            var login = await MitIDLoginAsync(site.NewClient(), false, "login", Guid.NewGuid());
            Assert.Equal(HttpStatusCode.OK, login.StatusCode);
            Assert.Contains("Der er ingen bruger knyttet til dette MitID.", await login.Content.ReadAsStringAsync());
            // Set-Cookie may be absent entirely, and GetValues throws when a header is missing, so
            // Contains guards it.
            Assert.False(login.Headers.Contains("Set-Cookie") && login.Headers.GetValues("Set-Cookie").Any(c => c.StartsWith("userCookie=")));
        }

        [Fact]
        public async Task ACancelledTransactionComesBackAsCancelled()
        {
            var login = await MitIDLoginAsync(site.NewClient(), false, "cancel", MitID);
            Assert.Equal(HttpStatusCode.OK, login.StatusCode);
            // The page HTML-encodes the message, so it is decoded before searching.
            Assert.Contains("MitID-login blev ikke gennemført: the user cancels the process.", WebUtility.HtmlDecode(await login.Content.ReadAsStringAsync()));
        }

        [Fact]
        public async Task MitIDErhvervFindsTheUserByTheErhvervIdentityOnly()
        {
            // The private identity's GUID is refused on the Erhverv path because only the
            // LoginOption 2 row is looked up there.
            var privateIdentity = await MitIDLoginAsync(site.NewClient(), true, "login", MitID, business: true);
            Assert.Contains("Der er ingen bruger knyttet til dette MitID.", await privateIdentity.Content.ReadAsStringAsync());

            var login = await MitIDLoginAsync(site.NewClient(), true, "login", MitIDErhverv, business: true);
            Assert.Equal(HttpStatusCode.Redirect, login.StatusCode);
            Assert.Equal("/", login.Headers.Location.OriginalString);
        }

        [Fact]
        public async Task ALoginTheSiteDoesNotAllowIsNeitherShownNorStarted()
        {
            var client = site.NewClient();
            // A request before the change lets the site set up its settings, which the next line
            // then alters in memory.
            await client.GetAsync("/Account/Login");
            // The change reaches the running site without touching the database. The finally block
            // restores it, because the other tests share this site and expect Erhverv to be
            // allowed.
            Settings.WebSettings[0].Scrive_dkMitIDErhverv = false;
            try
            {
                Assert.DoesNotContain("MitID Erhverv", await client.GetStringAsync("/Account/Login"));
                var start = await StartAsync(client, true);
                // A login the site does not allow is redirected back to the login page instead of
                // to Scrive.
                Assert.Equal("/Account/Login", start.Headers.Location.OriginalString);
            }
            finally
            {
                Settings.WebSettings[0].Scrive_dkMitIDErhverv = true;
            }
        }

        [Fact]
        public async Task AWrongAccessTokenShowsScrivesUnauthorizedError()
        {
            var client = site.NewClient();
            await client.GetAsync("/Account/Login");
            // The service is kept and swapped for one with a wrong token, then put back in finally
            // so later tests reach Scrive with the right one.
            var service = Settings.WebSettings[0].scriveService;
            Settings.WebSettings[0].scriveService = new ScriveService(1, "wrong-token");
            try
            {
                var start = await StartAsync(client, false);
                // The Scrive server refuses the token, and the site answers 200 with an error page
                // instead of a redirect.
                Assert.Equal(HttpStatusCode.OK, start.StatusCode);
                Assert.Contains("SCRIVE_Unathorized", await start.Content.ReadAsStringAsync());
            }
            finally
            {
                Settings.WebSettings[0].scriveService = service;
            }
        }
    }
}
