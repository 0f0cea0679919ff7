/*
 * Drives the user administration pages over HTTP through clients of the web site fixture, then
 * checks both the responses and the database rows behind them. Helpers write users, students and
 * grouping codes straight into the database. An admin client from AdminClientAsync, or a freshly
 * logged-in client, then calls the AccountAdmin actions. Successful form posts answer with a
 * redirect whose Location is checked, while a non-admin's requests come back with status 500. A
 * login counts as successful when it answers with a redirect; a plain OK means the login page was
 * shown again.
 */
using System.Net;
using GuardianWebCore.Utils;
using Microsoft.Data.SqlClient;
using Xunit;

namespace EnterpriseApplications.Tests
{
    /// <summary>The user administration (AccountAdmin) as an admin (admin/guardian) and a non-admin use it.</summary>
    public class AccountAdminTests : IClassFixture<WebSiteFixture>
    {
        /// <summary>
        /// Shared by all tests of the class, so users and students made by one test stay in the
        /// database; distinct user names and codes keep the tests apart.
        /// </summary>
        private readonly WebSiteFixture site;

        public AccountAdminTests(WebSiteFixture site) => this.site = site;

        private int AddUser(string userName, string password = "pw", bool isAdmin = false)
        {
            // The password goes through OldPasswordUtil.GenerateKeyAndSalt, and only the key and
            // salt are stored, so the user can later log in with the plain password.
            var keyAndSalt = OldPasswordUtil.GenerateKeyAndSalt(password);
            // Every user gets the same given and surname, and an email made of the user name plus
            // @example.dk, which the tests later look for on pages and in the log.
            site.Sql.Execute("INSERT INTO PAP_Users (UserName, GivenName, SurName, Email, IsAdmin, rfKey, rfSalt) VALUES (@p0, 'Gurli', 'Gris', @p1, @p2, @p3, @p4)",
                userName, userName + "@example.dk", isAdmin, keyAndSalt.key, keyAndSalt.salt);
            return Convert.ToInt32(Scalar("SELECT ID FROM PAP_Users WHERE UserName = @p0", userName));
        }

        private int AddStudent(string givenName, string municipalCode = null)
        {
            // A student spans three tables: the SLI row; a Students row whose StudieNr is the
            // lowercased given name and whose municipal code may be null; and a PAP_Connections
            // row with category K1.
            site.Sql.Execute("INSERT INTO SLI (GivenName, SurName, CPR) VALUES (@p0, 'Kursist', '0101901234')", givenName);
            // The highest SLI id is taken as the one just inserted.
            int sli = Convert.ToInt32(Scalar("SELECT MAX(ID) FROM SLI"));
            site.Sql.Execute("INSERT INTO Students (SLI_ID, StudieNr, Internship_MunicipalCode) VALUES (@p0, @p1, @p2)", sli, givenName.ToLower(), municipalCode);
            site.Sql.Execute("INSERT INTO PAP_Connections (SLI_ID, CategoryCode) VALUES (@p0, 'K1')", sli);
            return sli;
        }

        private int AddGroupingCode(string code)
        {
            site.Sql.Execute("INSERT INTO PAP_GroupingCodes (Code) VALUES (@p0)", code);
            return Convert.ToInt32(Scalar("SELECT ID FROM PAP_GroupingCodes WHERE Code = @p0", code));
        }

        private object Scalar(string query, params object[] values) => site.Sql.Scalar(query, values);

        private Task<HttpClient> AdminAsync() => site.AdminClientAsync();

        /// <summary>
        /// Sends the tuples as a URL-encoded form; with no tuples the body is an empty form.
        /// </summary>
        private static Task<HttpResponseMessage> PostAsync(HttpClient client, string url, params (string, string)[] form) =>
            client.PostAsync(url, new FormUrlEncodedContent(form.Select(f => new KeyValuePair<string, string>(f.Item1, f.Item2))));

        [Fact]
        public async Task AnAdminListsTheUsersWithTheirGroupingCodes()
        {
            int id = AddUser("listed");
            site.Sql.Execute("INSERT INTO PAP_Users_Xref_PAP_GroupingCodes (PAP_Users_ID, PAP_GroupingCodes_ID) VALUES (@p0, @p1)", id, AddGroupingCode("L101"));

            // The inner await yields the admin client, the outer one the page text.
            var page = await (await AdminAsync()).GetStringAsync("/AccountAdmin");
            // The user name and the grouping code are matched as whole table cells.
            Assert.Contains("<td>listed</td>", page);
            Assert.Contains("<td>L101</td>", page);
            Assert.Contains($"/AccountAdmin/Edit/{id}", page);
        }

        [Fact]
        public async Task ANonAdminIsRefused()
        {
            // A user without IsAdmin, with one student connected, logs in with its own password.
            int plain = AddUser("plain", "secret");
            int kept = AddStudent("Karl"), other = AddStudent("Olga");
            site.Sql.Execute("INSERT INTO PAP_Users_Xref_SLI (PAP_Users_ID, SLI_ID) VALUES (@p0, @p1)", plain, kept);
            var client = site.NewClient();
            await WebSiteFixture.LoginAsync(client, "plain", "secret");

            // Each refused request answers with status 500, and the queries that follow check that
            // none of the posts changed anything.
            Assert.Equal(HttpStatusCode.InternalServerError, (await client.GetAsync("/AccountAdmin")).StatusCode);
            Assert.Equal(HttpStatusCode.InternalServerError, (await PostAsync(client, "/AccountAdmin/Create", ("Username", "intruder"), ("Password", "x"))).StatusCode);
            Assert.Equal(HttpStatusCode.InternalServerError, (await PostAsync(client, "/AccountAdmin/Edit/1", ("Username", "plain"), ("IsAdmin", "true"))).StatusCode);
            Assert.Null(Scalar("SELECT ID FROM PAP_Users WHERE UserName = 'intruder'"));
            Assert.Equal(0, Convert.ToInt32(Scalar("SELECT IsAdmin FROM PAP_Users WHERE UserName = 'plain'")));

            // Nor may a non-admin see, add or remove the students connected to an account.
            Assert.Equal(HttpStatusCode.InternalServerError, (await client.GetAsync($"/AccountAdmin/GetConnectedStudents?PAP_UserID={plain}")).StatusCode);
            Assert.Equal(HttpStatusCode.InternalServerError, (await PostAsync(client, "/AccountAdmin/ConnectStudentToPAP_User", ("SLI_ID", other.ToString()), ("PAP_UserID", plain.ToString()))).StatusCode);
            Assert.Equal(HttpStatusCode.InternalServerError, (await PostAsync(client, "/AccountAdmin/DeleteConnectedStudent", ("SLI_ID", kept.ToString()), ("PAP_UserID", plain.ToString()))).StatusCode);
            // The user is still connected to the kept student, so neither the connect nor the
            // delete took effect.
            Assert.Equal(kept, Convert.ToInt32(Scalar("SELECT SLI_ID FROM PAP_Users_Xref_SLI WHERE PAP_Users_ID = @p0", plain)));
        }

        [Fact]
        public async Task AUserCreatedWithAnEmptyUserNameIsNamedByTheEmailAndLogsIn()
        {
            // The empty user name, the spaced given name and the empty phone check how the create
            // action fills in and trims fields.
            var answer = await PostAsync(await AdminAsync(), "/AccountAdmin/Create",
                ("Username", ""), ("GivenName", " Ny "), ("SurName", "Bruger"), ("Email", "ny@example.dk"), ("MobilePhone", ""), ("Password", "start1"));
            Assert.Equal("/AccountAdmin", answer.Headers.Location.OriginalString);
            // The user is stored under its email as user name, with " Ny " trimmed to "Ny".
            Assert.Equal("Ny", Scalar("SELECT GivenName FROM PAP_Users WHERE UserName = 'ny@example.dk'"));

            var login = await WebSiteFixture.LoginAsync(site.NewClient(), "ny@example.dk", "start1");
            Assert.Equal(HttpStatusCode.Redirect, login.StatusCode);
        }

        [Fact]
        public async Task AUserWithoutNameEmailOrPhoneIsRefusedWithTheReason()
        {
            var client = await AdminAsync();
            // Only a given name is sent, with no user name, email or phone.
            var answer = await PostAsync(client, "/AccountAdmin/Create", ("Username", ""), ("Email", ""), ("MobilePhone", ""), ("GivenName", "Ingen"));
            // The refusal redirects back to the form, and the reason appears on the next GET of
            // that form, so it outlives the redirect.
            Assert.Equal("/AccountAdmin/Create", answer.Headers.Location.OriginalString);
            var page = await client.GetStringAsync("/AccountAdmin/Create");
            Assert.Contains("<p class=\"error\">Brugeren skal oprettes med brugernavn, email eller telefonnummer</p>", page);
            Assert.Null(Scalar("SELECT ID FROM PAP_Users WHERE GivenName = 'Ingen'"));
        }

        [Fact]
        public async Task AnAdminEditsTheLoginOptionsAndThePassword()
        {
            int id = AddUser("edited", "old");
            var client = await AdminAsync();
            // The form asks for three login options: normal forms, private MitID with a valid
            // UUID, and MitID business with the text "no uuid".
            var answer = await PostAsync(client, $"/AccountAdmin/Edit/{id}", ("Username", "edited"), ("GivenName", "Gurli"), ("SurName", "Gris"),
                ("Email", ""), ("MobilePhone", "12345678"), ("Comment", "Mor "), ("Password", "new"), ("IsAdmin", "false"),
                ("normalLoginForms", "on"), ("privateMitID", "on"), ("MitIDExternalId", "0b6f1c52-7d1e-4d55-9a43-2f6b1d2f4e11"),
                ("mitIDBusiness", "on"), ("MitIDErhvervExternalId", "no uuid"));
            Assert.Equal("/AccountAdmin", answer.Headers.Location.OriginalString);
            // The invalid UUID does not stop the save: the post still redirects, and the list page
            // shows the reason.
            Assert.Contains("Ugyldigt UUID for MitIDErhverv", await client.GetStringAsync("/AccountAdmin"));

            // The comment "Mor " is stored trimmed.
            Assert.Equal("Mor", Scalar("SELECT Comment FROM PAP_Users WHERE ID = @p0", id));
            // Two option rows exist; the business option with the invalid id was not stored.
            Assert.Equal(2, Convert.ToInt32(Scalar("SELECT COUNT(*) FROM PAP_Users_LoginOptions WHERE PAP_Users_ID = @p0", id)));
            // The stored id is turned into a string and lowercased, so the comparison does not
            // depend on the case it comes back in.
            Assert.Equal("0b6f1c52-7d1e-4d55-9a43-2f6b1d2f4e11", Scalar("SELECT ExternalId FROM PAP_Users_LoginOptions WHERE PAP_Users_ID = @p0 AND LoginOption = 1", id).ToString().ToLower());
            Assert.Contains("value=\"0b6f1c52-7d1e-4d55-9a43-2f6b1d2f4e11\"", await client.GetStringAsync($"/AccountAdmin/Edit/{id}"));
            Assert.Equal(HttpStatusCode.Redirect, (await WebSiteFixture.LoginAsync(site.NewClient(), "edited", "new")).StatusCode);
            // The old password no longer works: the login page comes back with 200 rather than a
            // redirect.
            Assert.Equal(HttpStatusCode.OK, (await WebSiteFixture.LoginAsync(site.NewClient(), "edited", "old")).StatusCode);

            // A second edit sends an empty password and only the normal-forms option, with the
            // other fields left out.
            await PostAsync(client, $"/AccountAdmin/Edit/{id}", ("Username", "edited"), ("Password", ""), ("normalLoginForms", "on"));
            // The MitID row is gone, leaving one option.
            Assert.Equal(1, Convert.ToInt32(Scalar("SELECT COUNT(*) FROM PAP_Users_LoginOptions WHERE PAP_Users_ID = @p0", id)));
            // The empty password left "new" in force.
            Assert.Equal(HttpStatusCode.Redirect, (await WebSiteFixture.LoginAsync(site.NewClient(), "edited", "new")).StatusCode);
        }

        [Fact]
        public async Task AnAdminDeletesAUser()
        {
            int id = AddUser("deleted");
            var client = await AdminAsync();
            // The GET shows a confirmation page with the user's email; only the POST deletes.
            Assert.Contains("deleted@example.dk", await client.GetStringAsync($"/AccountAdmin/Delete/{id}"));
            var answer = await PostAsync(client, $"/AccountAdmin/Delete/{id}");
            Assert.Equal("/AccountAdmin", answer.Headers.Location.OriginalString);
            Assert.Null(Scalar("SELECT ID FROM PAP_Users WHERE ID = @p0", id));
        }

        [Fact]
        public async Task AnAdminAddsAndRemovesAGroupingCode()
        {
            int id = AddUser("grouped");
            int code = AddGroupingCode("G202");
            var client = await AdminAsync();
            (string, string)[] form = [("id", id.ToString()), ("GroupingID", code.ToString())];

            // Adding the same code twice answers "true" and then "false", and only one link row
            // exists.
            Assert.Equal("true", await (await PostAsync(client, "/AccountAdmin/UpdateGroupingCode", form)).Content.ReadAsStringAsync());
            Assert.Equal("false", await (await PostAsync(client, "/AccountAdmin/UpdateGroupingCode", form)).Content.ReadAsStringAsync());
            Assert.Equal(1, Convert.ToInt32(Scalar("SELECT COUNT(*) FROM PAP_Users_Xref_PAP_GroupingCodes WHERE PAP_Users_ID = @p0", id)));
            // The CreateGroup page marks the held code with its id.
            Assert.Contains($"data-id=\"{code}\"", await client.GetStringAsync($"/AccountAdmin/CreateGroup/{id}"));

            Assert.Equal("true", await (await PostAsync(client, "/AccountAdmin/DeleteGroupingCode", form)).Content.ReadAsStringAsync());
            Assert.Equal(0, Convert.ToInt32(Scalar("SELECT COUNT(*) FROM PAP_Users_Xref_PAP_GroupingCodes WHERE PAP_Users_ID = @p0", id)));
        }

        [Fact]
        public async Task AnAdminConnectsAndDisconnectsAStudentAndTheConnectionIsLogged()
        {
            int id = AddUser("guardian1");
            int sli = AddStudent("Sofus");
            var client = await AdminAsync();

            // The query string is filter[filters][0][value]=Sofus in URL-encoded form, and the
            // JSON result holds the student's SLI_ID.
            Assert.Contains("\"SLI_ID\":" + sli, await client.GetStringAsync($"/AccountAdmin/SearchStudent?Pap_UserID={id}&filter%5Bfilters%5D%5B0%5D%5Bvalue%5D=Sofus"));
            var connect = await PostAsync(client, "/AccountAdmin/ConnectStudentToPAP_User", ("SLI_ID", sli.ToString()), ("PAP_UserID", id.ToString()));
            Assert.Equal("{\"success\":true}", await connect.Content.ReadAsStringAsync());
            // The connected list gives the lowercased StudieNr under the key STUDIENR, and the
            // full name as given name plus surname.
            Assert.Contains("\"STUDIENR\":\"sofus\",\"FullName\":\"Sofus Kursist\"", await client.GetStringAsync($"/AccountAdmin/GetConnectedStudents?PAP_UserID={id}"));
            // Once connected, the student no longer shows up in this user's search.
            Assert.Equal("[]", await client.GetStringAsync($"/AccountAdmin/SearchStudent?Pap_UserID={id}&filter%5Bfilters%5D%5B0%5D%5Bvalue%5D=Sofus"));
            // Connecting writes a log row with the user's email and no end date.
            Assert.Equal("guardian1@example.dk", Scalar("SELECT eMail FROM PAP_Connections_log WHERE SLI_ID = @p0 AND PAP_Users_ID = @p1 AND EndDate IS NULL", sli, id));

            var disconnect = await PostAsync(client, "/AccountAdmin/DeleteConnectedStudent", ("SLI_ID", sli.ToString()), ("PAP_UserID", id.ToString()));
            Assert.Equal("{\"success\":true}", await disconnect.Content.ReadAsStringAsync());
            Assert.DoesNotContain("Sofus", await client.GetStringAsync($"/AccountAdmin/GetConnectedStudents?PAP_UserID={id}"));
            // Disconnecting adds no log row; it sets the end date on the existing one.
            Assert.Equal(1, Convert.ToInt32(Scalar("SELECT COUNT(*) FROM PAP_Connections_log WHERE SLI_ID = @p0", sli)));
            Assert.NotNull(Scalar("SELECT EndDate FROM PAP_Connections_log WHERE SLI_ID = @p0 AND PAP_Users_ID = @p1", sli, id));

            // The student page's access history (a language centre's), as an admin connected to the student sees it.
            site.Sql.Execute("INSERT INTO PAP_Users_Xref_SLI (PAP_Users_ID, SLI_ID) VALUES (1, @p0)", sli);
            // WebSettings[0] is static, so this switch affects the whole site; the finally block
            // turns it off again even when an assertion fails.
            GuardianWebCore.Settings.WebSettings[0].LanguageCenterFeatures = true;
            try
            {
                // Runs of whitespace are collapsed to single spaces, so the table row can be
                // matched as one string whatever the markup's line breaks.
                string page = System.Text.RegularExpressions.Regex.Replace(await client.GetStringAsync($"/Student/Index?SLI_ID={sli}"), @"\s+", " ");
                // The row holds the connected user's name, today as both start and end date in
                // dd-MM-yyyy form, and the category K1.
                Assert.Contains($"<td> Gurli Gris </td> <td> {DateTime.Today:dd-MM-yyyy} </td> <td> {DateTime.Today:dd-MM-yyyy} </td> <td> K1 </td>", page);
            }
            finally
            {
                GuardianWebCore.Settings.WebSettings[0].LanguageCenterFeatures = false;
            }
        }

        [Fact]
        public async Task RepopulatingConnectsTheStudentsOfTheUsersGroupingCodesAndKeepsManualOnes()
        {
            int id = AddUser("municipal");
            int held = AddGroupingCode("M301"), dropped = AddGroupingCode("M302");
            // Only the first student's municipal code matches the code the user holds. The second
            // is connected through M302, which the user does not hold, and the third is connected
            // by hand with no grouping code.
            int ofHeld = AddStudent("Holger", "M301"), ofDropped = AddStudent("Dagmar", "M302"), manual = AddStudent("Manne");
            site.Sql.Execute("INSERT INTO PAP_Users_Xref_PAP_GroupingCodes (PAP_Users_ID, PAP_GroupingCodes_ID) VALUES (@p0, @p1)", id, held);
            site.Sql.Execute("INSERT INTO PAP_Users_Xref_SLI (PAP_Users_ID, SLI_ID, PAP_GroupingCodes_ID) VALUES (@p0, @p1, @p2), (@p0, @p3, NULL)", id, ofDropped, dropped, manual);
            var client = await AdminAsync();

            // The GET shows a heading with the user's full name and, in brackets, the user name.
            Assert.Contains("<h1>Kursister for Gurli Gris (municipal)</h1>", await client.GetStringAsync($"/AccountAdmin/Update/{id}"));
            var answer = await PostAsync(client, $"/AccountAdmin/Update/{id}");
            Assert.Equal("/AccountAdmin", answer.Headers.Location.OriginalString);

            // The student of the held code is now connected through it, with the K1 category from
            // that student's PAP_Connections row.
            Assert.Equal("K1", Scalar("SELECT CategoryCode FROM PAP_Users_Xref_SLI WHERE PAP_Users_ID = @p0 AND SLI_ID = @p1 AND PAP_GroupingCodes_ID = @p2", id, ofHeld, held));
            // Two connections remain: the one through the held code and the manual one.
            Assert.Equal(2, Convert.ToInt32(Scalar("SELECT COUNT(*) FROM PAP_Users_Xref_SLI WHERE PAP_Users_ID = @p0", id)));
            // The connection made through the code the user does not hold has been removed.
            Assert.Null(Scalar("SELECT SLI_ID FROM PAP_Users_Xref_SLI WHERE PAP_Users_ID = @p0 AND SLI_ID = @p1", id, ofDropped));
            Assert.Contains("Holger", await client.GetStringAsync($"/AccountAdmin/GetConnectedStudents?PAP_UserID={id}"));
        }
    }
}
