/*
 * Sends notification mail through a configured mail account, over SMTP or through Microsoft Graph,
 * and reads two server-level settings from the database. SendGlobalErrorMail and SendStatusMail
 * look up a mail account ID in SQL and append the first CustomerID from LicenseKeys to the
 * subject. They then hand the account's sender and recipient to SendMailAsync, which turns plain
 * newlines into HTML breaks, builds a MailMessage and picks SMTP or SendMailAsyncGraph from the
 * account's UseGraph flag. Both lookups need SQLDBConnection open and MailAccounts loaded.
 * Check4RunOnServer matches this machine against a per-service server list, and GetSLISettings
 * reads two yes/no flags.
 */
using Graph.API;
using Microsoft.Data.SqlClient;
using Microsoft.Graph.Models;
using Microsoft.Graph.Users.Item.SendMail;
using System.Data;
using System.Diagnostics;
using System.Management;
using System.Net;
using System.Net.Mail;
using LinkedResource = System.Net.Mail.LinkedResource;
using UMS.Common;

namespace UserManagement
{
    public partial class UserManagement
    {
        /// <summary>
        /// Sends to the account named by Table_DatabaseInformation.GlobalMailAddress. The batch
        /// returns two result sets, so Tables[0] holds the account ID and Tables[1] the customer.
        /// Nothing is sent when the body is blank, the connection is not open, or no
        /// GlobalMailAddress is set. The subject gets the customer ID appended: "Import failed"
        /// with CustomerID 42 becomes "Import failed - 42".
        /// </summary>
        public async Task SendGlobalErrorMail(string MailSubject, string MailBody)
        {
            if (string.IsNullOrWhiteSpace(MailBody)) return;
            if (SQLDBConnection == null || SQLDBConnection.State != ConnectionState.Open) return;

            string SQLStr = @"
Select GlobalMailAddress From Table_DatabaseInformation Where GlobalMailAddress Is Not Null

Select Top 1 CustomerID From LicenseKeys
";
            SqlCommand SQLCmd = new(SQLStr, SQLDBConnection) { CommandTimeout = CommandTimeOut };
            DataSet TempDataset = new();
            SqlDataAdapter da = new(SQLCmd);
            // DataAdapter.Fill is synchronous, so it runs on a pool thread to keep the caller's
            // thread free.
            await Task.Run(() => da.Fill(TempDataset));
            if (TempDataset.Tables[0].Rows.Count == 0) return;
            // Only the first row counts. First throws when no entry in MailAccounts has that ID,
            // and the cast expects an int column.
            MailAccount MailAccount = MailAccounts.First(x => x.ID == (int)TempDataset.Tables[0].Rows[0]["GlobalMailAddress"]);
            int CustomerID = (int)TempDataset.Tables[1].Rows[0]["CustomerID"];
            MailSubject = MailSubject + " - " + CustomerID.ToString();

            // ThrowError is false here, so send failures are logged rather than raised to the
            // caller.
            await SendMailAsync(MailAccount.ID, MailAccount.MailAccountFrom, MailAccount.MailAccountTo, MailSubject, MailBody, false);
        }
        /// <summary>
        /// Same flow as SendGlobalErrorMail, but the account comes from the ConfigurationTable row
        /// whose Template equals TemplateName; an unknown template sends nothing.
        /// </summary>
        public async Task SendStatusMail(string TemplateName, string MailSubject, string MailBody)
        {
            if (string.IsNullOrWhiteSpace(MailBody)) return;
            if (SQLDBConnection == null || SQLDBConnection.State != ConnectionState.Open) return;

            string SQLStr = @"
Select Mail_ID From ConfigurationTable Where (Template = @Template)

Select Top 1 CustomerID From LicenseKeys
";
            SqlCommand SQLCmd = new(SQLStr, SQLDBConnection) { CommandTimeout = CommandTimeOut };
            SQLCmd.Parameters.AddWithValue("@Template", TemplateName);
            DataSet TempDataset = new();
            SqlDataAdapter da = new(SQLCmd);
            await Task.Run(() => da.Fill(TempDataset));
            if (TempDataset.Tables[0].Rows.Count == 0) return;
            MailAccount MailAccount = MailAccounts.First(x => x.ID == (int)TempDataset.Tables[0].Rows[0]["Mail_ID"]);
            int CustomerID = (int)TempDataset.Tables[1].Rows[0]["CustomerID"];
            MailSubject = MailSubject + " - " + CustomerID.ToString();

            await SendMailAsync(MailAccount.ID, MailAccount.MailAccountFrom, MailAccount.MailAccountTo, MailSubject, MailBody, false);
        }

        /// <summary>
        /// Returns without sending when the body, sender or recipient is blank.
        /// </summary>
        public async Task SendMailAsync(int MailID, string FromUser, string ToUser, string MessageSubject, string MessageBody, bool ThrowError)
        {
            if (string.IsNullOrWhiteSpace(MessageBody) || string.IsNullOrWhiteSpace(ToUser) || string.IsNullOrWhiteSpace(FromUser)) return;
            // The three break-plus-newline forms are collapsed first, so the general newline
            // replacement below cannot add a second break: "a<br>\r\nb" becomes "a<br>b", not
            // "a<br><br>b". Environment.NewLine is "\r\n" on Windows, so a bare "\n" in the body
            // is left as is.
            MessageBody = MessageBody.Replace("<br>" + Environment.NewLine, "<br>");
            MessageBody = MessageBody.Replace("<br />" + Environment.NewLine, "<br>");
            MessageBody = MessageBody.Replace("</br>" + Environment.NewLine, "<br>");
            MessageBody = MessageBody.Replace(Environment.NewLine, "<br>");
            // Mail subjects may not contain line breaks, so every CR and LF is removed outright
            // rather than converted.
            MessageSubject = MessageSubject.Replace(Environment.NewLine, "").Replace("\n", "").Replace("\r", "").Replace(Environment.NewLine, "");

            // IsBodyHtml is needed because the body now carries <br> tags. ToUser may hold several
            // comma-separated addresses, which MailMessage parses.
            MailMessage Email = new(FromUser, ToUser , MessageSubject, MessageBody) { IsBodyHtml = true };
            await SendMailAsync(Email, MailID, ThrowError);
        }
        public async Task SendMailAsync(MailMessage Email, int MailID, bool ThrowError)
        {
            // First throws InvalidOperationException when MailID matches no loaded account, before
            // either transport is tried.
            MailAccount MailAccount = MailAccounts.First(x => x.ID == MailID);

            if (MailAccount.UseGraph)
            {
                await SendMailAsyncGraph(Email, MailAccount, ThrowError);
            }
            else
            {
                using SmtpClient Client = new();
                try
                {
                    // Host, port, SSL and credentials all come from the account. DeliveryMethod
                    // Network sends straight to that server instead of to a pickup directory.
                    Client.Port = MailAccount.PortNumber;
                    Client.EnableSsl = MailAccount.UseSSL;
                    Client.Credentials = new NetworkCredential(MailAccount.MailServerUserName, MailAccount.MailServerPassword);
                    Client.Host = MailAccount.MailServer;
                    Client.DeliveryMethod = SmtpDeliveryMethod.Network;
                    await Client.SendMailAsync(Email);
                }
                catch (Exception ex)
                {
                    // With ThrowError the original exception is rethrown unchanged. Otherwise it
                    // goes to the log file when UseLogFile is set, else to the Windows event log.
                    // The inner exception's message is added only when it differs from the outer
                    // one.
                    if (ThrowError)
                        throw;
                    else
                    if (UseLogFile) await Write2LogFileAsync("(" + GetActualAsyncMethodName("SendMailAsync") + ") Error", ex.Message + (ex.InnerException != null ? (ex.InnerException.Message != ex.Message ? Environment.NewLine + "InnerException = " + ex.InnerException.Message : "") : ""), false);
                    else objEventLog.WriteEntry($"({GetActualAsyncMethodName("SendMailAsync")}) {ScriptName} Error{Environment.NewLine}{ex.Message}{(ex.InnerException != null ? (ex.InnerException.Message != ex.Message ? Environment.NewLine + "InnerException = " + ex.InnerException.Message : "") : "")}", EventLogEntryType.Error);
                }
            }
        }
        /// <summary>
        /// Maps the account fields onto Graph app credentials: MailServerUserName is the client ID,
        /// MailServerPassword the secret and MailServer the tenant, and the base URL comes from the
        /// GRAPH_BASE_URL environment variable. Only the subject, HTML body, To addresses and the
        /// linked resources of alternate views are carried over from the MailMessage. The message
        /// is sent as MailAccountFrom and is not kept in Sent Items.
        /// </summary>
        private async Task SendMailAsyncGraph(MailMessage Email, MailAccount MailAccount, bool ThrowError)
        {
            // Create the client
            ConnectionSettings connectionSettings = new() { ClientId = MailAccount.MailServerUserName, ClientSecret = MailAccount.MailServerPassword, TenantId = MailAccount.MailServer, BaseUrl = Environment.GetEnvironmentVariable("GRAPH_BASE_URL") };
            GraphClient graphClient = new(connectionSettings);

            // User Interface
            Users UserSync = new(graphClient.graphClient);

            // Create a request body for sending an email
            var requestBody = new SendMailPostRequestBody
            {
                Message = new Microsoft.Graph.Models.Message
                {
                    // Set the email subject and body
                    Subject = Email.Subject,
                    Body = new ItemBody { ContentType = BodyType.Html, Content = Email.Body },
                    ToRecipients = []
                },
                SaveToSentItems = false
            };

            // Add To recipients
            foreach (MailAddress Item in Email.To)
            {
                // Only the bare address is copied, so display names in the To list are dropped.
                requestBody.Message.ToRecipients.Add(new Recipient
                {
                    EmailAddress = new EmailAddress { Address = Item.Address }
                });
            }

            // Add images
            foreach (AlternateView AlternateViewItem in Email.AlternateViews)
            {
                foreach (LinkedResource LinkedResourceItem in AlternateViewItem.LinkedResources)
                {
                    // Each linked resource becomes an inline attachment with the same ContentId,
                    // so cid: references in the HTML body still resolve to the embedded image.
                    var file = new FileAttachment
                    {
                        OdataType = "#microsoft.graph.fileAttachment",
                        Name = LinkedResourceItem.ContentId,
                        ContentId = LinkedResourceItem.ContentId,
                        ContentType = LinkedResourceItem.ContentType?.MediaType,
                        IsInline = true
                    };
                    using (MemoryStream memoryStream = new())
                    {
                        // CopyTo reads from the stream's current position, so a resource stream
                        // that was already read yields fewer bytes or none.
                        LinkedResourceItem.ContentStream.CopyTo(memoryStream);
                        file.ContentBytes = memoryStream.ToArray();
                    }
                    // The attachment list is created only when the first inline image is found, so
                    // Attachments stays null for mails without images.
                    requestBody.Message.Attachments ??= [];
                    requestBody.Message.Attachments.Add(file);
                }
            }

            try
            {
                await UserSync.SendMail(MailAccount.MailAccountFrom, requestBody);
            }
            catch (Exception ex)
            {
                // Error handling matches the SMTP path: rethrow when ThrowError is set, otherwise
                // log to the file or the event log.
                if (ThrowError)
                    throw;
                else
                if (UseLogFile) await Write2LogFileAsync("(" + GetActualAsyncMethodName("SendMailAsyncGraph") + ") Error", ex.Message + (ex.InnerException != null ? (ex.InnerException.Message != ex.Message ? Environment.NewLine + "InnerException = " + ex.InnerException.Message : "") : ""), false);
                else objEventLog.WriteEntry($"({GetActualAsyncMethodName("SendMailAsyncGraph")}) {ScriptName} Error{Environment.NewLine}{ex.Message}{(ex.InnerException != null ? (ex.InnerException.Message != ex.Message ? Environment.NewLine + "InnerException = " + ex.InnerException.Message : "") : "")}", EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Returns true only when this machine appears in the semicolon-separated RunOnServer list
        /// of the Services row named ServiceName. An entry matches either the bare computer name or
        /// name.domain, ignoring case: for machine "srv01" in domain "corp.local", both "SRV01" and
        /// "srv01.corp.local" match. When there is no row or no match, it logs, sets SaveToSQLLog
        /// to false and returns false.
        /// </summary>
        public async Task<bool> Check4RunOnServer(string ServiceName)
        {
            bool FoundInDB = false;

            // Get Machine Name
            string MachineName = "";
            string Domain = "";
            using ManagementObjectSearcher searcher = new("root\\CIMV2", "SELECT Name, Domain FROM Win32_ComputerSystem");
            using ManagementObjectCollection queryResults = searcher.Get();
            // Win32_ComputerSystem describes the local computer; if several objects came back, the
            // last one's values would be kept.
            foreach (ManagementBaseObject queryObj in queryResults)
            {
                MachineName = queryObj["Name"].ToString().ToLower();
                Domain = queryObj["Domain"].ToString().ToLower();
            }

            // Getting the server configuration settings
            string SQLStr = "Select RunOnServer from Services Where (Name = @ServiceName)";
            SqlCommand SQLCmd = new(SQLStr, SQLDBConnection) { CommandTimeout = CommandTimeOut };
            SQLCmd.Parameters.AddWithValue("@ServiceName", ServiceName ?? "");
            SqlDataReader myReader = await SQLCmd.ExecuteReaderAsync();
            if (!myReader.HasRows)
            {
                myReader.Close();
                await Write2LogFileAsync("No server setting found in database for this server.", "", false);
                SaveToSQLLog = false;
                return false;
            }
            // Only the first matching Services row is read. Empty entries from doubled or trailing
            // semicolons are dropped by the split.
            myReader.Read();
            string[] ServersArr = myReader["RunOnServer"].ToString().Split([";"], StringSplitOptions.RemoveEmptyEntries);
            myReader.Close();

            // Find the server name in the list of servers
            foreach (string Item in ServersArr)
            {
                if (Item.Equals(MachineName, StringComparison.OrdinalIgnoreCase) || Item.Equals(MachineName + "." + Domain, StringComparison.OrdinalIgnoreCase))
                {
                    FoundInDB = true;
                    break;
                }
            }

            // Exit if the server is not found
            if (!FoundInDB)
            {
                await Write2LogFileAsync("No server setting found in database for this server.", "", false);
                SaveToSQLLog = false;
                return false;
            }
            else return true;
        }

        /// <summary>
        /// Returns (UseSLI, SLI_Employee_And_Student_Account), each true only when the column text
        /// equals "yes" in any case; any other value, NULL included, gives false. Throws when the
        /// table has no rows. If Distinct leaves several combinations, only the first row returned
        /// is used. No CommandTimeout is set, so the SqlCommand default applies.
        /// </summary>
        public async Task<(bool, bool)> GetSLISettings()
        {
            bool UseSLI = false;
            bool SLI_Employee_And_Student_Account = false;
            string SQLStr = "Select Distinct UseSLI, SLI_Employee_And_Student_Account From Table_DatabaseInformation";
            SqlCommand SQLCmd = new(SQLStr, SQLDBConnection);
            SqlDataReader myReader = await SQLCmd.ExecuteReaderAsync();
            if (!myReader.HasRows)
            {
                myReader.Close();
                throw new Exception("No SLI information");
            }
            myReader.Read();
            if (myReader["UseSLI"].ToString().Equals("yes", StringComparison.OrdinalIgnoreCase))
            {
                UseSLI = true;
            }
            if (myReader["SLI_Employee_And_Student_Account"].ToString().Equals("yes", StringComparison.OrdinalIgnoreCase))
            {
                SLI_Employee_And_Student_Account = true;
            }
            myReader.Close();
            return (UseSLI, SLI_Employee_And_Student_Account);
        }
    }
}
