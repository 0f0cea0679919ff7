// Tests of the SMS (005 through the site's SMSProvider) and mail (006 through the site's MailProvider) jobs:
// the site, its database seeded with SMS settings, mail accounts and a student, sends through the SMS gateway
// stand-in (stubs/SmsGateway), the SMTP stand-in (stubs/Smtp) and the Graph stand-in (stubs/Graph).
using System.Globalization;
using System.Net;
using System.Text.RegularExpressions;
using GuardianWebCore.Providers;
using Microsoft.Data.SqlClient;
using UMS;
using UMS.Common.SMS;
using Xunit;

namespace EnterpriseApplications.Tests
{
    public sealed class SmsAndMailFixture : IDisposable
    {
        public WebSiteFixture Site { get; } = new();
        /// <summary>
        /// Blocks on StartAsync because a property initializer cannot await.
        /// </summary>
        public SmsGatewayStandIn.Gateway Gateway { get; } = SmsGatewayStandIn.Gateway.StartAsync().GetAwaiter().GetResult();
        public SmtpStandIn.Mailbox Mailbox { get; } = new();
        public GraphStandIn.Server Graph { get; } = GraphStandIn.Server.Start();

        public SmsAndMailFixture()
        {
            Environment.SetEnvironmentVariable("SINCH_BASE_URL", Gateway.HttpUrl);
            Environment.SetEnvironmentVariable("GATEWAYAPI_BASE_URL", Gateway.HttpUrl);
            Environment.SetEnvironmentVariable("GRAPH_BASE_URL", Graph.BaseUrl);
            // Two Graph users: kontor, the address the Graph mail account sends from, and far,
            // whose inbox the Graph mail test reads.
            Graph.Seed("""{"users":[{"displayName":"Kontoret","mailNickname":"kontor","accountEnabled":true,"userPrincipalName":"kontor@school.example","mail":"kontor@school.example"},{"displayName":"Far","mailNickname":"far","accountEnabled":true,"userPrincipalName":"far@school.example","mail":"far@school.example"}]}""");
            // Read by the site at its start: the sample SMS server and SMTP account moved to the stand-ins' ports, a Graph account (2).
            Site.Sql.Execute("UPDATE SMSServerSettings SET SMSGatewayDNS = @p0", Gateway.HttpUrl);
            // The UPDATE has no WHERE, so it moves every MailAccounts row that exists at this
            // point. The Graph row inserted next is not touched.
            Site.Sql.Execute("UPDATE MailAccounts SET PortNumber = @p0", Mailbox.Port);
            // The user name, password and server here are "app", "secret" and "tenant". The Graph
            // test builds its own ConnectionSettings from the same three values to read the
            // recipient's inbox.
            Site.Sql.Execute("INSERT INTO MailAccounts (Description, MailAccountUserName, MailAccountPassword, MailAccountMailServer, MailAccountFrom, MailAccountTo, UseGraph) VALUES ('Office 365', 'app', 'secret', 'tenant', 'kontor@school.example', '', 1)");
            // SLI ID 7 with student number e7. The received-SMS test expects this row to be found
            // from the number 4512345678, even though the phone below is stored with spaces.
            Site.Sql.Execute("INSERT INTO SLI (ID, GivenName, SurName) VALUES (7, 'Eva', 'Elev')");
            Site.Sql.Execute("INSERT INTO Students (SLI_ID, StudieNr, MobilePhone, PrivateMail) VALUES (7, 'e7', '12 34 56 78', 'mor@home.example')");
            // Made after all seeding and then discarded; each test makes its own clients.
            Site.NewClient();
        }

        /// <summary>The first row of a query (null when none), dates written as yyyy-MM-dd HH:mm:ss.</summary>
        public object[] Row(string sql, params object[] values)
        {
            // Opens a connection per call. Values become @p0, @p1, … in order. A NULL column comes
            // back as DBNull, which string.Join writes as nothing: "5001|1|2024-05-06 07:08:09||0"
            // is a row whose gateway time is NULL.
            using var connection = new SqlConnection(Site.Sql.ConnectionString);
            connection.Open();
            using var command = new SqlCommand(sql, connection);
            for (int i = 0; i < values.Length; i++) command.Parameters.AddWithValue("@p" + i, values[i]);
            using var reader = command.ExecuteReader();
            if (!reader.Read()) return null;
            var row = new object[reader.FieldCount];
            reader.GetValues(row);
            // The fixed format makes joined rows compare the same under any current culture, such
            // as the da-DK one the log test sets.
            return row.Select(v => v is DateTime d ? d.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) : v).ToArray();
        }

        public void Dispose()
        {
            foreach (var name in new[] { "SINCH_BASE_URL", "GATEWAYAPI_BASE_URL", "GRAPH_BASE_URL" }) Environment.SetEnvironmentVariable(name, null);
            Site.Dispose();
            Gateway.DisposeAsync().AsTask().GetAwaiter().GetResult();
            Mailbox.Dispose();
            Graph.Dispose();
        }
    }

    public class SmsAndMailTests : IClassFixture<SmsAndMailFixture>
    {
        private readonly SmsAndMailFixture fixture;

        public SmsAndMailTests(SmsAndMailFixture fixture) => this.fixture = fixture;

        /// <summary>
        /// Fetches the login page to pick up the antiforgery token, then posts it with the input
        /// field. The answer body is returned whatever the status. The pattern needs the attributes
        /// in exactly the order name, type, value; otherwise the group is empty and an empty token
        /// is posted.
        /// </summary>
        private async Task<string> SendPin(HttpClient client, string input)
        {
            var page = await client.GetStringAsync("/Account/Login");
            var token = Regex.Match(page, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
            var answer = await client.PostAsync("/Account/SendPin", new FormUrlEncodedContent(new Dictionary<string, string> { ["input"] = input, ["__RequestVerificationToken"] = token }));
            return await answer.Content.ReadAsStringAsync();
        }

        [Fact]
        public async Task TheSiteTextsAPinToAStudentsPhoneThatLogsIn()
        {
            var client = fixture.Site.NewClient();
            Assert.Contains("Din pinkode er sendt til 12345678", await SendPin(client, "12345678"));

            // The fixture is shared, so each test filters on its own recipient. Only this test
            // sends to 12345678, and Single fails if a second SMS had already gone there.
            var sms = Assert.Single(fixture.Gateway.Messages, m => m.To == "12345678");
            // Gateway name and user come from the seeded SMS server settings that the site sends
            // with.
            Assert.Equal(("UMSSMSServer", "guardian"), (sms.Gateway, sms.User));
            string pin = Regex.Match(sms.Text, @"Din pinkode er: (\d{4})").Groups[1].Value;
            // The log row is found by the gateway's message id, written as text, together with the
            // phone number.
            Assert.Equal(0L, Convert.ToInt64(fixture.Site.Sql.Scalar("SELECT Status FROM SMSLog WHERE SMS_ID = @p0 AND SendToPhone = '12345678'", sms.Id.ToString())));
            var guardian = fixture.Site.NewClient();
            Assert.Equal(HttpStatusCode.Redirect, (await WebSiteFixture.LoginAsync(guardian, "12345678", pin)).StatusCode);
            Assert.Contains("Eva Elev", await guardian.GetStringAsync("/"));

            // A second request for the same number sends a second SMS rather than being refused.
            await SendPin(client, "12345678");
            Assert.Equal(2, fixture.Gateway.Messages.Count(m => m.To == "12345678"));
        }

        [Fact]
        public async Task AnSmsWithoutAPhoneNumberIsLoggedAsAnInputError()
        {
            // Through the site, an empty input is answered without the sent message.
            Assert.DoesNotContain("Din pinkode er sendt", await SendPin(fixture.Site.NewClient(), ""));
            // Snapshot of the gateway's message count, to show the direct call below sends
            // nothing.
            int sent = fixture.Gateway.Messages.Count;

            // Called directly with an empty phone number. No gateway message is added, and a log
            // row with status InputError is written, found by the start of its message.
            await SMSProvider.SendSMS("Guardian oprettelse", "domain", "", "Din pinkode er: 1234", "UMS Guardian");
            Assert.Equal(sent, fixture.Gateway.Messages.Count);
            Assert.Equal((long)SMSStatus.InputError, Convert.ToInt64(fixture.Site.Sql.Scalar("SELECT Status FROM SMSLog WHERE SendToPhone = '' AND Message LIKE 'Din pinkode er: 1234%'")));
        }

        [Theory]
        [InlineData(SMSGateWaySolution.UMSSMSServer, ModemTypes.SMSGatewayDK, "UMSSMSServer", "23456789", "23456789")]
        [InlineData(SMSGateWaySolution.Batchsms, ModemTypes.SMSGatewayDK, "DK", "23456789", "4523456789")]
        [InlineData(SMSGateWaySolution.Batchsms, ModemTypes.SMSGatewayDK, "DK", "+4523456789", "+4523456789")]
        [InlineData(SMSGateWaySolution.Batchsms, ModemTypes.SMSGatewayUS, "Sinch", "23456789", "23456789")]
        [InlineData(SMSGateWaySolution.Batchsms, ModemTypes.SMSGatewayEU, "GatewayAPI", "23456789", "23456789")]
        public async Task EachGatewayTakesTheSmsAndAnswersItsStatus(SMSGateWaySolution solution, ModemTypes modem, string gateway, string phone, string received)
        {
            var settings = new SMSSettings
            {
                GateWaySolution = solution, ModemType = modem, SMSGatewayUserName = "guardian", SMSGatewayPassword = "pw", ApiToken = "token",
                SMSGatewayDNS = modem == ModemTypes.SMSGatewayDK ? fixture.Gateway.HttpsUrl : fixture.Gateway.HttpUrl, CountryCode = "45", LocalNumberLength = 8
            };
            // Danish letters and a line break, to check that text survives each gateway's
            // encoding.
            var sms = new SMS { SendToPhone = phone, Message = "Hej æøå" + Environment.NewLine + "linje 2" };

            string id = await SMSProvider.SMS.SendSMS2User(settings, sms);
            var got = Assert.Single(fixture.Gateway.Messages, m => m.Id.ToString() == id);
            // Only the first line is compared. TrimEnd removes the \r that Environment.NewLine
            // leaves on Windows.
            Assert.Equal((gateway, received, "Hej æøå"), (got.Gateway, got.To, got.Text.Split('\n')[0].TrimEnd('\r')));
            Assert.Equal(SMSStatus.Reached_Recipient_Phone, await SMSProvider.SMS.GetSMSErrorCode(settings, id));

            var unknown = await Assert.ThrowsAsync<UMSException>(() => SMSProvider.SMS.GetSMSErrorCode(settings, "999999"));
            Assert.Equal(UMSExceptionCode.SMSServerError404, unknown.ExceptionCode);
        }

        [Fact]
        public async Task TheSmsLogFollowsAnSmsFromSendingToDeliveryAndRemoval()
        {
            // Runs under da-DK, whose date format differs from the one Row writes, and restores
            // the caller's culture in finally.
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("da-DK");
            try
            {
                var sms = SMSProvider.SMS;
                var when = new DateTime(2024, 5, 6, 7, 8, 9);
                // WriteSMS2Log returns the new row's ID, which the rest of the test uses.
                int id = await sms.WriteSMS2Log(new SMSSettings(), new SMS { SendToPhone = "87654321", Message = "Hej", WhenSubmitted = when, Status = SMSStatus.Submitted2Gateway });
                // The columns are SMS_ID, Status, WhenSent, WhenSentFromGateway and SendRetries.
                string Row() => string.Join("|", fixture.Row("SELECT SMS_ID, Status, WhenSent, WhenSentFromGateway, SendRetries FROM SMSLog WHERE ID = @p0", id));

                // Sets the gateway id 5001, status 1 and the send time. The gateway time is still
                // empty and retries are 0.
                await sms.UpdateSMS2Log(id, "5001", when);
                Assert.Equal("5001|1|2024-05-06 07:08:09||0", Row());
                // Found by gateway id, not row ID: status 2, and the gateway time becomes when
                // plus one minute, 07:09:09.
                await sms.UpdateSMSLog_Success("5001", when.AddMinutes(1));
                Assert.Equal("5001|2|2024-05-06 07:08:09|2024-05-06 07:09:09|0", Row());
                // Status by gateway id, then retries by row ID, give status 3 and 2 retries.
                await sms.UpdateSMS2LogStatus("5001", SMSStatus.Message_Not_Delivered);
                await sms.UpdateSMSLogRetries(id, 2);
                Assert.Equal("5001|3|2024-05-06 07:08:09|2024-05-06 07:09:09|2", Row());
                // This overload, with a status instead of a gateway id, resets SMS_ID to -1, sets
                // status 5 and sets the send time to when plus one hour, 08:08:09.
                await sms.UpdateSMS2Log(id, SMSStatus.Stopped, when.AddHours(1));
                Assert.Equal("-1|5|2024-05-06 08:08:09|2024-05-06 07:09:09|2", Row());
                await sms.UpdateSMS2Log_ID(id, SMSStatus.Gateway_Failed_Sending);
                // The last status write leaves status 2. The gateway time is now written at run
                // time, so only its year is checked.
                await sms.UpdateSMS2LogStatus(id, SMSStatus.Reached_Recipient_Phone);
                Assert.StartsWith("-1|2|2024-05-06 08:08:09|" + DateTime.Now.Year, Row());

                await sms.DeleteSMSLogEntry(id);
                // Scalar returns null when no row is left.
                Assert.Null(fixture.Site.Sql.Scalar("SELECT ID FROM SMSLog WHERE ID = @p0", id));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public async Task AReceivedSmsIsLoggedWithTheStudentWhosePhoneItCameFrom()
        {
            // Country code 45 and an eight-digit local length, so 4512345678 has 12345678 as its
            // local part.
            var settings = new SMSSettings { CountryCode = "45", LocalNumberLength = 8 };
            // Returns the new SMSReceiveLog row ID. The expected row shows the student's user name
            // e7 and SLI ID 7, with the number kept as received.
            int id = await SMSProvider.SMS.Write2SMSReceiveLog(settings, ModemTypes.SMSGatewayEU, "4512345678", "Ja tak", "DELIVERED", new DateTime(2024, 5, 6, 7, 8, 9));

            Assert.Equal("e7|7|4512345678|Ja tak|DELIVERED|2024-05-06 07:08:09", string.Join("|", fixture.Row("SELECT UserName, SLI_ID, PhoneNumber, Message, Status, ReceivedFromGateway FROM SMSReceiveLog WHERE ID = @p0", id)));
        }

        [Fact]
        public async Task TheSiteMailsAPinToAGuardiansAddressOverSmtp()
        {
            Assert.Contains("Din pinkode er sendt til mor@home.example", await SendPin(fixture.Site.NewClient(), "mor@home.example"));

            // Exactly one mail to this address so far. User is the SMTP login name; From and
            // Subject come from the site's mail setup.
            var mail = Assert.Single(fixture.Mailbox.Messages, m => m.Message.To.ToString() == "mor@home.example");
            Assert.Equal(("guardian", "guardian@school.example", "Velkommen til Guardian"), (mail.User, mail.Message.From.ToString(), mail.Message.Subject));
            Assert.Matches(@"Din pinkode er: \d{4}", mail.Message.HtmlBody);

            // A second request mails a second PIN.
            Assert.Contains("Din pinkode er sendt til mor@home.example", await SendPin(fixture.Site.NewClient(), "mor@home.example"));
            Assert.Equal(2, fixture.Mailbox.Messages.Count(m => m.Message.To.ToString() == "mor@home.example"));
            // The PIN from the newest mail is used, and the login below accepts it.
            string pin = Regex.Match(fixture.Mailbox.Messages.Last(m => m.Message.To.ToString() == "mor@home.example").Message.HtmlBody, @"Din pinkode er: (\d{4})").Groups[1].Value;
            var guardian = fixture.Site.NewClient();
            Assert.Equal(HttpStatusCode.Redirect, (await WebSiteFixture.LoginAsync(guardian, "mor@home.example", pin)).StatusCode);
            Assert.Contains("Eva Elev", await guardian.GetStringAsync("/"));
        }

        [Fact]
        public async Task MailFromAGraphAccountReachesTheRecipientsInbox()
        {
            await MailProvider.SendMail(2, "Forældremøde", "Torsdag kl. 18", "far@school.example");

            var client = new Graph.API.GraphClient(new Graph.API.ConnectionSettings { ClientId = "app", TenantId = "tenant", ClientSecret = "secret", BaseUrl = fixture.Graph.BaseUrl }).graphClient;
            var inbox = (await client.Users["far@school.example"].Messages.GetAsync()).Value;
            // Exactly one message in the inbox, from the account's address.
            Assert.Equal(("Forældremøde", "kontor@school.example"), (Assert.Single(inbox).Subject, inbox[0].From.EmailAddress.Address));
            Assert.Equal("Torsdag kl. 18", inbox[0].Body.Content);
        }
    }
}
