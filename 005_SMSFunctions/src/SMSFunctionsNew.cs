/*
 * Sends SMS messages and looks up their delivery status through one of several HTTP gateways, and
 * records outgoing and incoming messages in SQL Server log tables. A gateway settings row is
 * loaded from the database into SMSSettings, and the send and status methods then branch on
 * GateWaySolution and ModemType. Every gateway branch goes through one shared HttpClient. Every
 * database method opens its own connection through Connect2SQLServer and disposes it when done.
 * Only the full-argument constructor loads the login-encryption flag and salt, and
 * GetSMSServerSettings uses them to decrypt the stored gateway password and API token.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using UMS;
using UMS.Common.SMS;
using UMS.Data.Models.Helpers;
using UMS.Data.Utilities;

namespace SMSFunctions
{
    /// <summary>
    /// Instances keep connection details and the encryption state loaded at construction, so one
    /// instance can run many send, status and log calls against the same database.
    /// </summary>
    public class SMSFunctionsNew
    {
        /// <summary>
        /// Computed once per instance when it is created, then placed into each SQL batch that
        /// stamps a local time with SWITCHOFFSET, so every timestamp from this instance uses the
        /// same offset.
        /// </summary>
        private readonly string TimeZoneOffsetString = DateTimeHelper.GetTimeZoneOffsetAsString();

        /// <summary>
        /// These fields are used to build a connection string only when ConnectionString is blank
        /// or whitespace.
        /// </summary>
        public string SQLServer = "";
        public string SQLDataBaseName = "";
        public string SQLUser = "";
        public string SQLPassword = "";
        public bool SQLConnectionEncryption = false;
        public bool SQLConnectionTrustServerCertificate = false;
        /// <summary>
        /// When not blank, this is used exactly as given and the separate server, database and
        /// credential fields are ignored.
        /// </summary>
        public string ConnectionString = "";

        /// <summary>
        /// Set only by SetEncryptionSettings. Together with SaltBytes it is passed to
        /// EncryptDecrypt when stored secrets are read.
        /// </summary>
        private bool Encryption = false;
        /// <summary>
        /// Stays null unless SetEncryptionSettings has run. If the database has no EncryptLogins
        /// column it holds the UTF-8 bytes of an empty string.
        /// </summary>
        private byte[] SaltBytes;
        /// <summary>
        /// Its Source is assigned only in the full-argument constructor. The status lookup writes
        /// error entries to it.
        /// </summary>
        private readonly EventLog objEventLog = new();
        /// <summary>
        /// Static, so all instances and both request helpers share one client and its connection
        /// pool. Each call builds its own HttpRequestMessage.
        /// </summary>
        private static System.Net.Http.HttpClient client = new HttpClient();

        /// <summary>
        /// Leaves every connection field empty, so Connect2SQLServer throws until ConnectionString
        /// or the server and database fields are set. Encryption stays false and SaltBytes stays
        /// null.
        /// </summary>
        public SMSFunctionsNew()
        {
        }

        /// <summary>
        /// Connect2SQLServer uses the given string as it is. Encryption settings are not loaded, so
        /// Encryption stays false and SaltBytes stays null.
        /// </summary>
        public SMSFunctionsNew(string ConnectionString)
        {
            this.ConnectionString = ConnectionString;
        }

        public SMSFunctionsNew(string Server, string DataBaseName, string User, string Password, bool Encrypt, bool SMSGateWayServer, bool TrustServerCertificate = false)
        {
            SQLServer = Server;
            SQLDataBaseName = DataBaseName;
            SQLUser = User;
            SQLPassword = Password;
            SQLConnectionEncryption = Encrypt;
            SQLConnectionTrustServerCertificate = TrustServerCertificate;
            // Registers an event source under the Application log if one is not yet there. If
            // checking or creating it throws, the entry source falls back to "Application" so that
            // logging can still happen.
            try
            {
                if (!EventLog.SourceExists("SMS Functions"))
                {
                    EventLog.CreateEventSource("SMS Functions", "Application");
                }
                objEventLog.Source = "SMS Functions";
            }
            catch (Exception)
            {
                objEventLog.Source = "Application";
            }

            // When the instance is not for the gateway server, the encryption flag and salt are
            // read from the database here. The async call is run on a thread-pool task and blocked
            // on, so the constructor does not return until that query has finished or thrown.
            if (!SMSGateWayServer)
            {
                //Encryption Settings
                Task.Run(async () =>
                {
                    await SetEncryptionSettings();
                }).GetAwaiter().GetResult();
            }
        }

        /// <summary>
        /// Sends the request with a timeout and returns the response body. On an HTTP error status
        /// it throws an exception chosen from the status code, the modem type and the body.
        /// </summary>
        private async static Task<string> MakeHttpClientCall(HttpRequestMessage Request, ModemTypes? ModemType = null, int TimeOutSecond = 60)
        {
            HttpResponseMessage result = null;
            string resultStr = "";
            try
            {
                // The token only covers SendAsync. A timeout there surfaces as a cancellation
                // exception, which the HttpRequestException handler below does not catch, so it
                // reaches the caller unchanged.
                using (CancellationTokenSource cts = new(TimeSpan.FromSeconds(TimeOutSecond)))
                {
                    result = await client.SendAsync(Request, cts.Token).ConfigureAwait(false);
                }

                // The body is read before the status check so that the catch block still has the
                // gateway's error text in resultStr.
                resultStr = await result.Content.ReadAsStringAsync();
                result.EnsureSuccessStatusCode();
                return resultStr;
            }
            catch (HttpRequestException ex)
            {
                // A null result means the failure came from SendAsync before any response arrived.
                // In that case only the final rethrow applies.
                if (result != null)
                {
                    switch (result.StatusCode)
                    {
                        // A 404 with an empty or whitespace body rethrows the original exception.
                        // A 404 with a body becomes a UMSException carrying that body with the 404
                        // code.
                        case HttpStatusCode.NotFound:
                            if (string.IsNullOrWhiteSpace(resultStr))
                            {
                                throw;
                            }
                            throw new UMSException(resultStr, ex, UMSExceptionCode.SMSServerError404);
                        // A 422 is given a special code only for the EU modem when its JSON error
                        // object has code "0x0313". Every other 422 drops through to the generic
                        // handling below.
                        case HttpStatusCode.UnprocessableEntity:
                            if (ModemType.HasValue)
                            {
                                if (ModemType == ModemTypes.SMSGatewayEU)
                                {
                                    UMS.Data.Models.Sms.gatewayapi.Error errResult = JsonSerializer.Deserialize<UMS.Data.Models.Sms.gatewayapi.Error>(resultStr);
                                    if (errResult.code == "0x0313")
                                    {
                                        throw new UMSException(resultStr, ex, UMSExceptionCode.SMSModemError0x0313BadInput);
                                    }
                                }
                            }
                            break;
                        default:
                            break;
                    }
                    // For any other status with a non-empty body, the message, the body and the
                    // request URL are combined into one exception so that the gateway's own
                    // explanation is kept.
                    if (!string.IsNullOrEmpty(resultStr))
                    {
                        throw new Exception(ex.Message + Environment.NewLine + resultStr + Environment.NewLine + "URL = " + Request.RequestUri.AbsoluteUri, ex);
                    }
                }
                throw;
            }
        }

        /// <summary>
        /// Normalises a phone number against the configured country code and local length. It
        /// either strips a leading "+" or leading zeros and removes the country code, or adds
        /// "00"+country code. Example with CountryCode "45" and LocalNumberLength 8: "+45 12345678"
        /// becomes "4512345678" (10 = 2+8 digits, starts with 45), then "12345678", and with
        /// AddCountryCode it becomes "004512345678".
        /// </summary>
        public string SMSStripLocalCountryCode(SMSSettings SMSSettings, string SenderNumber, bool AddCountryCode)
        {
            // Spaces are removed first so that every later length comparison counts digits only.
            SenderNumber = SenderNumber.Replace(" ", "");
            string tmpSenderNumber = SenderNumber;
            // A leading "+" is stripped and leading zeros are then left in place. Without a "+",
            // all leading zeros are stripped, so "004512345678" and "04512345678" both become
            // "4512345678".
            if (tmpSenderNumber.StartsWith(('+').ToString()))
            {
                tmpSenderNumber = tmpSenderNumber.TrimStart('+');
            }
            else
            {
                if (tmpSenderNumber.StartsWith(('0').ToString()))
                {
                    tmpSenderNumber = tmpSenderNumber.TrimStart('0');
                }
            }

            // This branch is taken only when the length matches country code plus local length. If
            // such a number starts with a different code, for example "+4612345678" with code
            // "45", neither assignment inside runs and the space-stripped input, "+" included, is
            // returned unchanged.
            if (tmpSenderNumber.Length == SMSSettings.CountryCode.Length + SMSSettings.LocalNumberLength)
            {
                if (tmpSenderNumber.StartsWith(SMSSettings.CountryCode))
                {
                    // After this Substring the remainder is exactly LocalNumberLength digits long,
                    // because the outer length test already fixed the total.
                    SenderNumber = tmpSenderNumber.Substring(SMSSettings.CountryCode.Length);
                    if (AddCountryCode)
                    {
                        if (SenderNumber.Length == SMSSettings.LocalNumberLength)
                        {
                            SenderNumber = "00" + SMSSettings.CountryCode + SenderNumber;
                        }
                        else
                        {
                            SenderNumber = "00" + SenderNumber;
                        }
                    }
                }
            }
            else
            {
                // Here the number has any other length. It is returned without its "+" or leading
                // zeros. Example: "0012345678" becomes "12345678", which is 8 digits, so with
                // AddCountryCode it becomes "004512345678". A 13-digit "+4412345678901" becomes
                // "004412345678901".
                SenderNumber = tmpSenderNumber;
                if (AddCountryCode)
                {
                    if (SenderNumber.Length == SMSSettings.LocalNumberLength)
                    {
                        SenderNumber = "00" + SMSSettings.CountryCode + SenderNumber;
                    }
                    else
                    {
                        SenderNumber = "00" + SenderNumber;
                    }
                }
            }
            return SenderNumber;
        }

        /// <summary>
        /// Decides whether a number is outside the configured country. A null, empty or whitespace
        /// number counts as not international.
        /// </summary>
        public bool IsInternational(SMSSettings SMSSettings, string SenderNumber)
        {
            if (string.IsNullOrWhiteSpace(SenderNumber))
            {
                return false;
            }
            else
            {
                SenderNumber = SenderNumber.Replace(" ", "");
                // Both "+" and leading zeros are trimmed here, in that order, so "+45…", "0045…"
                // and "45…" all reduce to the same digits for the prefix tests.
                string tmpSenderNumber = SenderNumber.TrimStart('+').TrimStart('0');
                if (SenderNumber.StartsWith(('+').ToString()) && !tmpSenderNumber.StartsWith(SMSSettings.CountryCode))
                {
                    // With CountryCode "45": "+4412345678" returns true here.
                    return true;
                }
                else if (SenderNumber.StartsWith(('+').ToString()) && tmpSenderNumber.StartsWith(SMSSettings.CountryCode))
                {
                    // "+4512345678" returns false here, whatever its length.
                    return false;
                }
                else if (tmpSenderNumber.StartsWith(SMSSettings.CountryCode) && tmpSenderNumber.Length == SMSSettings.CountryCode.Length + SMSSettings.LocalNumberLength)
                {
                    // Without "+", the country code prefix counts as domestic only at the full
                    // length. Example: "004512345678" trims to "4512345678", which is 10 digits,
                    // so it returns false.
                    return false;
                }
                else if (tmpSenderNumber.Length == SMSSettings.LocalNumberLength)
                {
                    // A bare local number such as "12345678" (8 digits) is domestic.
                    return false;
                }
                else
                {
                    // Anything else without "+" is treated as foreign. Example: "004412345678901"
                    // trims to 13 digits not starting with "45", so it returns true.
                    return true;
                }
            }
        }

        /// <summary>
        /// Loads the login-encryption flag and salt. The batch checks that the EncryptLogins column
        /// exists and otherwise yields 0 and an empty salt, so databases without that column still
        /// give a usable result.
        /// </summary>
        private async Task SetEncryptionSettings()
        {
            using (SqlConnection LocalSQLDBConnection = await Connect2SQLServer())
            {
                {
                    string SQLStr = @"
if Exists(Select COLUMN_NAME
    From INFORMATION_SCHEMA.COLUMNS
    Where
    (Lower(TABLE_NAME) = Lower('Table_DatabaseInformation'))
    And(Lower(COLUMN_NAME) = Lower('EncryptLogins'))
    )
    Select EncryptLogins, EncryptionSalt From Table_DatabaseInformation
Else
    Select 0 As EncryptLogins, '' As EncryptionSalt
";
                    SqlCommand SQLCmd = new(SQLStr, LocalSQLDBConnection);
                    using (SqlDataReader myReader = await SQLCmd.ExecuteReaderAsync())
                    {
                        // Only the first row is read.
                        myReader.Read();
                        Encryption = Convert.ToBoolean(myReader["EncryptLogins"]);
                        // The salt string is kept as its UTF-8 bytes, the form in which it is
                        // passed to EncryptDecrypt.
                        SaltBytes = Encoding.UTF8.GetBytes(myReader["EncryptionSalt"].ToString());
                        myReader.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Reads the gateway settings from the first SMSServerSettings row. The password and API
        /// token go through EncryptDecrypt with the flag and salt loaded at construction.
        /// </summary>
        public async Task<SMSSettings> GetSMSServerSettings()
        {
            using (SqlConnection LocalSQLDBConnection = await Connect2SQLServer())
            {
                {
                    string SQLStr = @"Select * From SMSServerSettings";
                    SqlCommand SQLCmd = new(SQLStr, LocalSQLDBConnection);
                    using (SqlDataReader myReader = await SQLCmd.ExecuteReaderAsync())
                    {
                        // With no rows, a default SMSSettings is returned instead of throwing, so
                        // callers must handle empty gateway and country fields.
                        if (!myReader.HasRows)
                        {
                            return new SMSSettings();
                        }

                        myReader.Read();
                        // The direct casts need non-null columns of matching SQL types, since a
                        // DBNull value cannot be unboxed to int, DateTime or bool. BlackListet is
                        // split on CRLF with empty lines dropped, so a stored "111\r\n\r\n222"
                        // gives two entries.
                        SMSSettings conn = new()
                        {
                            SMSGatewayDNS = myReader["SMSGatewayDNS"].ToString(),
                            SMSGatewayUserName = myReader["SMSGatewayUserName"].ToString(),
                            SMSGatewayPassword = EncryptDecrypt.GetDecryptedValue(Encryption, SaltBytes, myReader["SMSGatewayPassword"].ToString()),
                            GateWaySolution = (SMSGateWaySolution)myReader["GatewaySolution"],
                            ModemType = (ModemTypes)myReader["ModemType"],
                            MaxReplyTime = (int)myReader["SMSMaxReplyTime"],
                            ApiToken = EncryptDecrypt.GetDecryptedValue(Encryption, SaltBytes, myReader["ApiToken"].ToString()),
                            BlackListet = myReader["BlackListet"].ToString().Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList(),
                            CountryCode = myReader["CountryCode"].ToString(),
                            Days2KeepLogEntries = (int)myReader["Days2KeepLogEntries"],
                            KeyWord = myReader["KeyWord"].ToString(),
                            LocalNumberLength = (int)myReader["LocalNumberLength"],
                            Region = (int)myReader["Region"],
                            SendRetries = (int)myReader["SendRetries"],
                            SendEndTime = (DateTime)myReader["SendEndTime"],
                            SendStartTime = (DateTime)myReader["SendStartTime"],
                            AllowUCS2 = (bool)myReader["AllowUCS2"]
                        };
                        return conn;
                    }
                }
            }
        }

        /// <summary>
        /// Returns an opened connection that the caller owns and must dispose. Each call opens a
        /// new one.
        /// </summary>
        public async Task<SqlConnection> Connect2SQLServer()
        {
            string SQLStr;
            // An explicit ConnectionString takes precedence. Otherwise the string is built from
            // the separate fields, and both server and database name are required.
            if (string.IsNullOrWhiteSpace(ConnectionString))
            {
                if (SQLServer == "" || SQLDataBaseName == "")
                {
                    throw new Exception("SQL Server or SQl database name is blank");
                }

                // Multiple active result sets are enabled, and the Encrypt and
                // TrustServerCertificate flags are written as True/False text.
                SQLStr = "Server=tcp:" + SQLServer + ";Database=" + SQLDataBaseName + ";MultipleActiveResultSets=True;Encrypt=" + SQLConnectionEncryption.ToString() + ";TrustServerCertificate=" + SQLConnectionTrustServerCertificate.ToString() + ";Connection Timeout=30";
                // Single quotes in the user and password are doubled because the values are
                // wrapped in single quotes. A blank user switches to integrated Windows
                // authentication instead.
                if (SQLUser != "")
                    SQLStr += ";UID='" + SQLUser.Replace("'", "''") + "';PWD='" + SQLPassword.Replace("'", "''") + "'";
                else
                {
                    SQLStr += ";Trusted_Connection=Yes";
                }
            }
            else
            {
                SQLStr = ConnectionString;
            }

            SqlConnection NewSQLDBConnection = new()
            {
                ConnectionString = SQLStr
            };
            await NewSQLDBConnection.OpenAsync();
            return NewSQLDBConnection;
        }

        /// <summary>
        /// Gets the delivery status of a previously sent message, either from the gateway server or
        /// by querying the configured modem's HTTP API directly.
        /// </summary>
        public async Task<SMSStatus> GetSMSErrorCode(SMSSettings SMSSettings, string SMS_ID)
        {
            if (!SMSSettings.SMSGatewayDNS.ToLower().Contains("http://") && !SMSSettings.SMSGatewayDNS.ToLower().Contains("https://"))
            {
                SMSSettings.SMSGatewayDNS = "HTTP://" + SMSSettings.SMSGatewayDNS;
            }
            if (SMSSettings.GateWaySolution == SMSGateWaySolution.UMSSMSServer)
            {
                return await GetSMSErrorCodeGateWayServer(SMSSettings, SMS_ID);
            }
            else
            {
                switch (SMSSettings.ModemType)
                {
                    // The SMSGatewayPassword value is used as a URL path segment and ApiToken as a
                    // bearer token. The SINCH_BASE_URL environment variable, when set, replaces
                    // the default base address.
                    case ModemTypes.SMSGatewayUS:
                        HttpRequestMessage Request = new()
                        {
                            Method = HttpMethod.Get,
                            RequestUri = new Uri($"{Environment.GetEnvironmentVariable("SINCH_BASE_URL") ?? "https://us.sms.api.sinch.com"}/xms/v1/{SMSSettings.SMSGatewayPassword}/batches/{SMS_ID}/delivery_report")
                        };
                        Request.Headers.Add("Authorization", "Bearer " + SMSSettings.ApiToken);
                        string resultStr = await MakeHttpClientCall(Request, SMSSettings.ModemType);
                        {
                            UMS.Data.Models.Sms.Sinch.SMSReport sms;
                            try
                            {
                                sms = System.Text.Json.JsonSerializer.Deserialize<UMS.Data.Models.Sms.Sinch.SMSReport>(resultStr);
                            }
                            catch (JsonException ex)
                            {
                                throw new Exception(resultStr, ex);
                            }
                            if (sms != null)
                            {
                                // Only the first status entry decides the result. DELIVERED gives
                                // Reached_Recipient_Phone, Queued or Dispatched give
                                // Submitted2Gateway, and any other text gives
                                // Gateway_Failed_Sending.
                                foreach (var Recipient in sms.statuses)
                                {
                                    if (Recipient.status.Equals("DELIVERED", StringComparison.OrdinalIgnoreCase))
                                    {
                                        return SMSStatus.Reached_Recipient_Phone;
                                    }
                                    else
                                    {
                                        if (Recipient.status.Equals("Queued", StringComparison.OrdinalIgnoreCase) || Recipient.status.Equals("Dispatched", StringComparison.OrdinalIgnoreCase))
                                        {
                                            return SMSStatus.Submitted2Gateway;
                                        }
                                        else
                                        {
                                            return SMSStatus.Gateway_Failed_Sending;
                                        }
                                    }
                                }
                            }
                        }
                        // Reached when the report deserialises to null or has no status entries.
                        throw new Exception("Could not read SMS send result");
                    case ModemTypes.SMSGatewayEU:
                        HttpRequestMessage Request_EU = new()
                        {
                            Method = HttpMethod.Get
                        };
                        // Region 0 and 1 choose different default hosts. GATEWAYAPI_BASE_URL, when
                        // set, overrides both.
                        switch (SMSSettings.Region)
                        {
                            case 0:
                                Request_EU.RequestUri = new Uri((Environment.GetEnvironmentVariable("GATEWAYAPI_BASE_URL") ?? "https://gatewayapi.com") + "/rest/mtsms/" + SMS_ID);
                                break;
                            case 1:
                                Request_EU.RequestUri = new Uri((Environment.GetEnvironmentVariable("GATEWAYAPI_BASE_URL") ?? "https://gatewayapi.eu") + "/rest/mtsms/" + SMS_ID);
                                break;
                        }
                        // Basic authentication with the API token as user name and an empty
                        // password: the encoded text is "token:".
                        Request_EU.Headers.Add("Authorization", "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(SMSSettings.ApiToken + ":")));
                        string resultStr_EU = await MakeHttpClientCall(Request_EU, SMSSettings.ModemType);
                        {
                            UMS.Data.Models.Sms.gatewayapi.SMS sms;
                            try
                            {
                                sms = System.Text.Json.JsonSerializer.Deserialize<UMS.Data.Models.Sms.gatewayapi.SMS>(resultStr_EU);
                            }
                            catch (JsonException ex)
                            {
                                throw new Exception(resultStr_EU, ex);
                            }
                            if (sms != null)
                            {
                                // Only the first recipient is examined. A missing dsnstatus means
                                // no delivery report yet, so the message counts as still
                                // submitted.
                                foreach (var Recipient in sms.recipients)
                                {
                                    if (Recipient.dsnstatus == null)
                                    {
                                        return SMSStatus.Submitted2Gateway;
                                    }
                                    else if (Recipient.dsnstatus.Equals("DELIVERED", StringComparison.OrdinalIgnoreCase))
                                    {
                                        return SMSStatus.Reached_Recipient_Phone;
                                    }
                                    else
                                    {
                                        // Statuses that are still in transit give
                                        // Submitted2Gateway, and the final failures UNDELIVERABLE
                                        // and REJECTED give Message_Not_Delivered.
                                        if (Recipient.dsnstatus.Equals("BUFFERED", StringComparison.OrdinalIgnoreCase) || Recipient.dsnstatus.Equals("ENROUTE", StringComparison.OrdinalIgnoreCase) || Recipient.dsnstatus.Equals("ACCEPTED", StringComparison.OrdinalIgnoreCase))
                                        {
                                            return SMSStatus.Submitted2Gateway;
                                        }
                                        else if (Recipient.dsnstatus.Equals("UNDELIVERABLE", StringComparison.OrdinalIgnoreCase) || Recipient.dsnstatus.Equals("REJECTED", StringComparison.OrdinalIgnoreCase))
                                        {
                                            return SMSStatus.Message_Not_Delivered;
                                        }
                                        else
                                        {
                                            // For any other status, the recipient object is
                                            // serialised so that the exception or event log entry
                                            // shows every field the gateway returned.
                                            string message = System.Text.Json.JsonSerializer.Serialize(Recipient, new JsonSerializerOptions() { WriteIndented = true });
                                            // Error code 6403 is raised as its own exception code
                                            // so callers can tell it apart. Other codes are only
                                            // logged, and the result is Gateway_Failed_Sending.
                                            if (Recipient.dsnerrorcode == 6403)
                                            {
                                                throw new UMSException(message, UMSExceptionCode.SMSModemError6403IncorrectNumber);
                                            }
                                            else
                                            {
                                                objEventLog.WriteEntry("Error sending message with SMS_ID = " + SMS_ID + "\r\n" + message, EventLogEntryType.Error);
                                                return SMSStatus.Gateway_Failed_Sending;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        throw new Exception("Could not read SMS send result");
                    case ModemTypes.SMSGatewayDK:
                        // The whole address is lowercased and an http scheme is turned into https.
                        // This also changes the caller's SMSSettings.
                        SMSSettings.SMSGatewayDNS = SMSSettings.SMSGatewayDNS.ToLower().Replace("http://", "https://");
                        // The user name and password are URL-encoded into the query string. SMS_ID
                        // is inserted as it is.
                        HttpRequestMessage request = new()
                        {
                            Method = HttpMethod.Get,
                            RequestUri = new Uri($"{SMSSettings.SMSGatewayDNS}/webservice/getstatus.php?username={HttpUtility.UrlEncode(SMSSettings.SMSGatewayUserName)}&pwd={HttpUtility.UrlEncode(SMSSettings.SMSGatewayPassword)}&id={SMS_ID}")
                        };
                        // This local client hides the shared static one, so this branch sends
                        // through its own HttpClient.
                        HttpClient client = new();
                        HttpResponseMessage result = null;

                        try
                        {
                            result = await client.SendAsync(request);
                            // A reason phrase other than "ok", in any case, throws here, before
                            // the status code is checked. Because this is a plain Exception, the
                            // HttpRequestException handler below does not catch it.
                            if (result.ReasonPhrase != null && !result.ReasonPhrase.Equals("ok", StringComparison.OrdinalIgnoreCase))
                            {
                                throw new Exception(result.ReasonPhrase);
                            }

                            result.EnsureSuccessStatusCode();
                            string response = await result.Content.ReadAsStringAsync();
                            string SendID = response.Trim();
                            // The trimmed body must be numeric. The one recognised text reply,
                            // "nothing found in sms gateway database", becomes a 404 UMSException,
                            // and any other text is thrown as the message.
                            if (!IsNumeric(SendID))
                            {
                                if (SendID.ToLower().Contains("nothing found in sms gateway database"))
                                {
                                    throw new UMSException(response, UMSExceptionCode.SMSServerError404);
                                }

                                throw new Exception(SendID);
                            }

                            // The gateway's number is cast straight to SMSStatus, so its status
                            // codes must match the enum values.
                            return (SMSStatus)(Convert.ToInt32(SendID));
                        }
                        catch (HttpRequestException)
                        {
                            // When a response exists, its body becomes the message of a
                            // status-error UMSException. Otherwise the original exception is
                            // rethrown.
                            if (result?.Content != null)
                            {
                                string ErrorResult = await result.Content.ReadAsStringAsync();
                                throw new UMSException(ErrorResult, UMSExceptionCode.SMSServerStatusError);
                            }
                            else
                            {
                                throw;
                            }
                        }
                    default:
                        throw new NotSupportedException("Modem type not supported = " + SMSSettings.ModemType.ToString());
                }
            }
        }

        /// <summary>
        /// Returns true as soon as one character of the message is not in the allowed character
        /// set, meaning the text needs UCS-2. An empty message returns false. Example: "Hello €"
        /// gives false and "Dzień" gives true because of 'ń'.
        /// </summary>
        public static bool UCS2Encoding(string message)
        {
            // The comparison is ordinal and per UTF-16 char. This list must be kept the same as
            // the one in StripUCS2Characters, or detection and stripping will disagree.
            string GSM7BitCharacters = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789!\"#$%&'()*+,-./_:;<=>?@£¥§¿ΔΦΓΛΩΠΨΣΘΞèéùìòÇØøÅåÆæßÉÄÖÑÜäöñüàäöñüà^{}[]~|€\n\r\x1b ";
            foreach (var item in message)
            {
                if (!GSM7BitCharacters.Contains(item.ToString()))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Keeps only characters found in the allowed set and drops the rest without replacing
        /// them. Example: "Zażółć" becomes "Za", since ż, ó, ł and ć are not listed.
        /// </summary>
        public static string StripUCS2Characters(string message)
        {
            string GSM7BitCharacters = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789!\"#$%&'()*+,-./_:;<=>?@£¥§¿ΔΦΓΛΩΠΨΣΘΞèéùìòÇØøÅåÆæßÉÄÖÑÜäöñüàäöñüà^{}[]~|€\n\r\x1b ";
            string StrippedUCS2 = "";
            foreach (var item in message)
            {
                if (GSM7BitCharacters.Contains(item.ToString()))
                {
                    StrippedUCS2 += item;
                }
            }
            return StrippedUCS2;
        }

        /// <summary>
        /// Validates and normalises the recipient, then sends the message through the configured
        /// gateway and returns the identifier that gateway assigns to it. Both the SMS and the
        /// SMSSettings objects passed in may be changed along the way.
        /// </summary>
        public async Task<string> SendSMS2User(SMSSettings SMSSettings, SMS SMS)
        {
            if (string.IsNullOrEmpty(SMS.SendToPhone))
            {
                throw new Exception("No phonenumber entered.");
            }
            else
            {
                // Only "+" and spaces are removed before the numeric check. IsNumeric also accepts
                // decimal, hex and boolean text, not just digits.
                if (!IsNumeric(SMS.SendToPhone.Replace("+", "").Replace(" ", "")))
                {
                    throw new Exception("Phone number is not numeric");
                }
                else
                {
                    // The blacklist is checked against the number as entered and, when stripping
                    // is on, again after normalisation. Example with code "45": a list entry
                    // "004512345678" does not match "+45 12345678" but does match its normalised
                    // form.
                    if (SMSSettings.BlackListet.Count > 0)
                        if (SMSSettings.BlackListet.Contains(SMS.SendToPhone, StringComparer.OrdinalIgnoreCase))
                        {
                            throw new UMSException("Phonenumber is blacklistet.", UMSExceptionCode.SMSGatewayError4007RecipientBlackListed);
                        }

                    if (SMSSettings.StripLocalCountryCode)
                    {
                        // The normalised number replaces SendToPhone on the caller's SMS object,
                        // so later logging sees the "00"-prefixed form.
                        SMS.SendToPhone = SMSStripLocalCountryCode(SMSSettings, SMS.SendToPhone, true);
                        if (SMSSettings.BlackListet.Count > 0)
                            if (SMSSettings.BlackListet.Contains(SMS.SendToPhone, StringComparer.OrdinalIgnoreCase))
                            {
                                throw new UMSException("Phonenumber is blacklistet.", UMSExceptionCode.SMSGatewayError4007RecipientBlackListed);
                            }
                    }
                }
            }
            if (!SMSSettings.SMSGatewayDNS.ToLower().Contains("http://") && !SMSSettings.SMSGatewayDNS.ToLower().Contains("https://"))
            {
                SMSSettings.SMSGatewayDNS = "HTTP://" + SMSSettings.SMSGatewayDNS;
            }
            // The gateway-server path returns the server's integer ID as text and skips the UCS-2
            // handling below.
            if (SMSSettings.GateWaySolution == SMSGateWaySolution.UMSSMSServer)
            {
                int ResultID = await SendWithSMSGateWayServer(SMSSettings, SMS);
                return ResultID.ToString();
            }
            else
            {
                // When UCS-2 is not allowed, the message is stripped to the allowed set and the
                // flag is forced off. Only the EU request uses the flag.
                bool UseUCS2Encoding = UCS2Encoding(SMS.Message);
                if (!SMSSettings.AllowUCS2)
                {
                    UseUCS2Encoding = false;
                    SMS.Message = StripUCS2Characters(SMS.Message);
                }

                switch (SMSSettings.ModemType)
                {
                    case ModemTypes.SMSGatewayUS:
                        // The address is forced to https and then used as the base of the
                        // delivery-report callback URL, not as the send endpoint.
                        SMSSettings.SMSGatewayDNS = SMSSettings.SMSGatewayDNS.ToLower().Replace("http://", "https://");
                        UMS.Data.Models.Sms.Sinch.SMS sms = new()
                        {
                            body = SMS.Message,
                            from = SMSSettings.SMSGatewayUserName,
                            delivery_report = "summary",
                            callback_url = SMSSettings.SMSGatewayDNS + "/SMSServer/Sinch.asmx/UpdateStatus",
                            to = new string[] { SMS.SendToPhone }
                        };
                        HttpRequestMessage Request = new()
                        {
                            Method = HttpMethod.Post,
                            RequestUri = new Uri((Environment.GetEnvironmentVariable("SINCH_BASE_URL") ?? "https://us.sms.api.sinch.com") + "/xms/v1/" + SMSSettings.SMSGatewayPassword + "/batches")
                        };
                        Request.Headers.Add("Authorization", "Bearer " + SMSSettings.ApiToken);
                        {
                            // Null properties are left out of the JSON body.
                            var PostData = System.Text.Json.JsonSerializer.Serialize(sms, new JsonSerializerOptions() { DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull });
                            Request.Content = new StringContent(PostData);
                        }
                        Request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                        string resultStr = await MakeHttpClientCall(Request, SMSSettings.ModemType, SMSSettings.SendTimeOut);
                        {
                            UMS.Data.Models.Sms.Sinch.SMS ResponseSMS;
                            try
                            {
                                ResponseSMS = System.Text.Json.JsonSerializer.Deserialize<UMS.Data.Models.Sms.Sinch.SMS>(resultStr);
                            }
                            catch (JsonException ex)
                            {
                                throw new Exception(resultStr, ex);
                            }
                            // A null result from the first deserialisation (for example a literal
                            // "null" body) is tried again as an ID list. When that works, the
                            // first ID is returned.
                            if (ResponseSMS != null)
                            {
                                return ResponseSMS.id;
                            }
                            else
                            {
                                UMS.Data.Models.Sms.gatewayapi.SMSs SMSs = System.Text.Json.JsonSerializer.Deserialize<UMS.Data.Models.Sms.gatewayapi.SMSs>(resultStr);
                                if (SMSs != null)
                                {
                                    foreach (long id in SMSs.ids)
                                    {
                                        return id.ToString();
                                    }
                                }
                            }
                        }
                        // Reached when neither response shape yields an ID.
                        throw new Exception("Could not read SMS send result");
                    case ModemTypes.SMSGatewayEU:
                        SMSSettings.SMSGatewayDNS = SMSSettings.SMSGatewayDNS.ToLower().Replace("http://", "https://");
                        UMS.Data.Models.Sms.gatewayapi.SMS sms_EU = new()
                        {
                            message = SMS.Message,
                            sender = SMSSettings.SMSGatewayUserName,
                            encoding = UseUCS2Encoding ? "UCS2" : "UTF8",
                            callback_url = SMSSettings.SMSGatewayDNS + "/SMSServer/gatewayapi.asmx/UpdateStatus",
                            recipients = new UMS.Data.Models.Sms.gatewayapi.Recipient[] { new UMS.Data.Models.Sms.gatewayapi.Recipient() { msisdn = SMS.SendToPhone } }
                        };
                        HttpRequestMessage Request_EU = new()
                        {
                            Method = HttpMethod.Post
                        };
                        // The same Region-to-host choice as in the EU status lookup, here pointed
                        // at the send endpoint.
                        switch (SMSSettings.Region)
                        {
                            case 0:
                                Request_EU.RequestUri = new Uri((Environment.GetEnvironmentVariable("GATEWAYAPI_BASE_URL") ?? "https://gatewayapi.com") + "/rest/mtsms");
                                break;
                            case 1:
                                Request_EU.RequestUri = new Uri((Environment.GetEnvironmentVariable("GATEWAYAPI_BASE_URL") ?? "https://gatewayapi.eu") + "/rest/mtsms");
                                break;
                        }
                        Request_EU.Headers.Add("Authorization", "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(SMSSettings.ApiToken + ":")));
                        {
                            var PostData = System.Text.Json.JsonSerializer.Serialize(sms_EU, new JsonSerializerOptions() { DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull });
                            Request_EU.Content = new StringContent(PostData);
                        }
                        Request_EU.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                        string resultStr_EU = await MakeHttpClientCall(Request_EU, SMSSettings.ModemType, SMSSettings.SendTimeOut);
                        {
                            UMS.Data.Models.Sms.gatewayapi.SMSs SMSs;
                            try
                            {
                                SMSs = System.Text.Json.JsonSerializer.Deserialize<UMS.Data.Models.Sms.gatewayapi.SMSs>(resultStr_EU);
                            }
                            catch (JsonException ex)
                            {
                                throw new Exception(resultStr_EU, ex);
                            }
                            if (SMSs != null)
                            {
                                // Only the first returned ID is used. An empty list falls through
                                // to the exception below.
                                foreach (long id in SMSs.ids)
                                {
                                    return id.ToString();
                                }
                            }
                        }

                        throw new Exception("Could not read SMS send result");
                    case ModemTypes.SMSGatewayDK:
                        SMSSettings.SMSGatewayDNS = SMSSettings.SMSGatewayDNS.ToLower().Replace("http://", "https://");
                        // Line breaks are made single LF before URL-encoding, so CRLF and LF both
                        // reach the gateway as one encoded newline.
                        string Message = SMS.Message.Replace("\r\n", "\n");
                        Message = HttpUtility.UrlEncode(Message);
                        Message = Message.Replace("\r\n", "\n");

                        // A number of exactly local length gets the country code prepended with no
                        // "00" or "+". Example: "12345678" becomes "4512345678" with code "45".
                        if (SMS.SendToPhone.Length == SMSSettings.LocalNumberLength)
                        {
                            SMS.SendToPhone = SMSSettings.CountryCode + SMS.SendToPhone;
                        }
                        HttpRequestMessage request = new()
                        {
                            Method = HttpMethod.Get,
                            RequestUri = new Uri($"{SMSSettings.SMSGatewayDNS}/source/send_sms.php?username={HttpUtility.UrlEncode(SMSSettings.SMSGatewayUserName)}&pwd={HttpUtility.UrlEncode(SMSSettings.SMSGatewayPassword)}&from=ums&to={HttpUtility.UrlEncode(SMS.SendToPhone)}&message={Message}")
                        };
                        HttpClient client = new();
                        string response = "";
                        try
                        {
                            // The HTTP status is not checked here. Only a numeric trimmed body
                            // counts as success, and any other body is thrown as the message.
                            var result = await client.SendAsync(request);
                            response = await result.Content.ReadAsStringAsync();
                            string SendID = response.Trim();
                            if (!IsNumeric(SendID))
                            {
                                throw new Exception(response);
                            }

                            return SendID.ToString();
                        }
                        catch (HttpRequestException ex)
                        {
                            // The body is included when it was read before the failure. Otherwise
                            // the original message is used.
                            if (!string.IsNullOrEmpty(response))
                            {
                                throw new Exception(response, ex);
                            }
                            else
                            {
                                throw new Exception(ex.Message, ex);
                            }
                        }
                    default:
                        throw new NotSupportedException("Modem type not supported = " + SMSSettings.ModemType.ToString());
                }
            }
        }

        /// <summary>
        /// Posts the recipient, message and gateway credentials as a form to the gateway server and
        /// expects a bare integer ID back. Convert.ToInt32 throws on any other body. The default
        /// 60-second timeout applies, with no modem type given.
        /// </summary>
        private async static Task<int> SendWithSMSGateWayServer(SMSSettings SMSSettings, SMS SMS)
        {
            HttpRequestMessage Request = new()
            {
                Method = HttpMethod.Post,
                RequestUri = new Uri(SMSSettings.SMSGatewayDNS + "/api/SMS/SendSMS")
            };
            FormUrlEncodedContent content = new(new[]
            {
                new KeyValuePair<string, string>("Username", SMSSettings.SMSGatewayUserName),
                new KeyValuePair<string, string>("Password", SMSSettings.SMSGatewayPassword),
                new KeyValuePair<string, string>("MobilePhone", SMS.SendToPhone),
                new KeyValuePair<string, string>("Message", SMS.Message),
            });
            Request.Content = content;
            Request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
            string resultStr = await MakeHttpClientCall(Request);
            return Convert.ToInt32(resultStr);
        }

        /// <summary>
        /// Asks the gateway server for a message's status by its ID. A non-numeric reply is raised
        /// as a status-error UMSException, and a numeric one is cast to SMSStatus.
        /// </summary>
        private async static Task<SMSStatus> GetSMSErrorCodeGateWayServer(SMSSettings SMSSettings, string SMS_ID)
        {
            HttpRequestMessage Request = new()
            {
                Method = HttpMethod.Post,
                RequestUri = new Uri(SMSSettings.SMSGatewayDNS + "/api/SMS/GetSMSErrorCode")
            };
            FormUrlEncodedContent content = new(new[]
            {
                new KeyValuePair<string, string>("Username", SMSSettings.SMSGatewayUserName),
                new KeyValuePair<string, string>("Password", SMSSettings.SMSGatewayPassword),
                new KeyValuePair<string, string>("ID", SMS_ID)
            });
            Request.Content = content;
            Request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
            string resultStr = await MakeHttpClientCall(Request);
            if (!IsNumeric(resultStr))
            {
                throw new UMSException(resultStr, UMSExceptionCode.SMSServerStatusError);
            }
            return (SMSStatus)(Convert.ToInt32(resultStr));
        }

        /// <summary>
        /// Marks every SMSLog row with this SMS_ID as delivered and sets the gateway send time. A
        /// null ID is matched as an empty string.
        /// </summary>
        public async Task UpdateSMSLog_Success(string SMS_ID, DateTime WhenSent)
        {
            // The date is formatted as dd-MM-yyyy HH:mm:ss with the invariant culture so that SQL
            // Server convert style 105 reads day and month in that order. The two must be changed
            // together.
            await SQLCommand($"Update SMSLog Set WhenSentFromGateway = Convert(DateTime, '{WhenSent.ToString("dd-MM-yyyy HH:mm:ss", CultureInfo.InvariantCulture)}', 105), Status = " + ((int)SMSStatus.Reached_Recipient_Phone).ToString() + @" Where (SMS_ID = @SMS_ID)", new SqlParameter("@SMS_ID", SMS_ID ?? ""));
        }

        /// <summary>
        /// Stores the gateway's message ID and send time on one log row, found by its numeric ID.
        /// </summary>
        public async Task UpdateSMS2Log(long ID, string SMS_ID, DateTime WhenSent)
        {
            await SQLCommand(@"Update SMSLog Set SMS_ID = @SMS_ID, WhenSent = Convert(datetime, '" + WhenSent.ToString("dd-MM-yyyy HH:mm:ss", CultureInfo.InvariantCulture) + @"', 105) Where (ID = " + ID + ")", new SqlParameter("@SMS_ID", SMS_ID ?? ""));
        }

        /// <summary>
        /// Used when no gateway ID exists: SMS_ID is set to '-1' and the given status and send time
        /// are stored.
        /// </summary>
        public async Task UpdateSMS2Log(long ID, SMSStatus Status, DateTime WhenSent)
        {
            await SQLCommand(@"Update SMSLog Set SMS_ID = '-1', Status = " + ((int)Status).ToString() + ", WhenSent = Convert(datetime, '" + WhenSent.ToString("dd-MM-yyyy HH:mm:ss", CultureInfo.InvariantCulture) + @"', 105) Where (ID = " + ID + ")");
        }

        /// <summary>
        /// Sets the status of the rows with this SMS_ID. Only Reached_Recipient_Phone also stamps
        /// WhenSentFromGateway, with the current UTC time shifted by the instance's offset.
        /// </summary>
        public async Task UpdateSMS2LogStatus(string SMS_ID, SMSStatus Status)
        {
            await SQLCommand($@"
Declare @GetDate As DateTime = SWITCHOFFSET(Convert(DatetimeOffset, GetUTCDate()), '{TimeZoneOffsetString}')

Update SMSLog Set Status = {(int)Status}{(Status == SMSStatus.Reached_Recipient_Phone ? ", WhenSentFromGateway = @GetDate " : "")} Where (SMS_ID = @SMS_ID)
", new SqlParameter("@SMS_ID", SMS_ID ?? ""));
        }

        /// <summary>
        /// Same status update as the SMS_ID overload, but targets one row by its numeric ID.
        /// </summary>
        public async Task UpdateSMS2LogStatus(long ID, SMSStatus Status)
        {
            await SQLCommand($@"
Declare @GetDate As DateTime = SWITCHOFFSET(Convert(DatetimeOffset, GetUTCDate()), '{TimeZoneOffsetString}')

Update SMSLog Set Status = {(int)Status}{(Status == SMSStatus.Reached_Recipient_Phone ? ", WhenSentFromGateway = @GetDate " : "")} Where (ID = {ID})
");
        }

        /// <summary>
        /// Like UpdateSMS2LogStatus by ID, but also sets SMS_ID to '-1'.
        /// </summary>
        public async Task UpdateSMS2Log_ID(long ID, SMSStatus Status)
        {
            await SQLCommand($@"
Declare @GetDate As DateTime = SWITCHOFFSET(Convert(DatetimeOffset, GetUTCDate()), '{TimeZoneOffsetString}')

Update SMSLog Set SMS_ID = '-1', Status = {(int)Status}{(Status == SMSStatus.Reached_Recipient_Phone ? ", WhenSentFromGateway = @GetDate " : "")} Where (ID = {ID})
");
        }

        /// <summary>
        /// Inserts one outgoing-message row and returns its new identity value. When UCS-2 is not
        /// allowed, the caller's message text is stripped first, so the log stores what would be
        /// sent.
        /// </summary>
        public async Task<int> WriteSMS2Log(SMSSettings SMSSettings, SMS SMS)
        {
            if (!SMSSettings.AllowUCS2)
            {
                SMS.Message = StripUCS2Characters(SMS.Message);
            }
            using (SqlConnection LocalSQLDBConnection = await Connect2SQLServer())
            {
                {
                    // The booleans are written as quoted 'True'/'False' text, which SQL Server
                    // converts for the insert. A null or zero settings ID is stored as NULL.
                    // SCOPE_IDENTITY returns the ID of this insert only.
                    string SQLStr = $@"
Declare @GetDate As DateTime = SWITCHOFFSET(Convert(DatetimeOffset, GetUTCDate()), '{TimeZoneOffsetString}')

Insert Into SMSLog (ModemType, SendToUserName, SendToDomain, SendToPhone, SendFromUserName, SendFromDomain, Message
, WhenSubmitted, SendStartTime, SendEndTime, WhenSent
, Status, AutoGenerated, AllowAnswerBack, confidential, EntryType
, UMSWebGeneralSettings_ID
, SMS_ID

)
Values
({(int)SMS.ModemType}, @SendToUserName, @SendToDomain, @SendToPhone, @SendFromUserName, @SendFromDomain, @Message
, @WhenSubmitted, @SendStartTime, @SendEndTime, @WhenSent
, {(int)SMS.Status}, '{SMS.AutoGenerated}', '{SMS.AllowAnswerBack}', '{SMS.Confidential}', {(int)SMS.EntryType}
, {((SMS.UMSWebGeneralSettings_ID != null && SMS.UMSWebGeneralSettings_ID != 0) ? SMS.UMSWebGeneralSettings_ID.ToString() : "Null")}
, @SMS_ID
)

SELECT Convert(int, SCOPE_IDENTITY()) As ID
";
                    SqlCommand SQLCmd = new(SQLStr, LocalSQLDBConnection);
                    // Null text fields are stored as empty strings, except SMS_ID, which becomes
                    // NULL when it is blank.
                    SQLCmd.Parameters.AddWithValue("SendToUserName", SMS.SendToUserName ?? "");
                    SQLCmd.Parameters.AddWithValue("SendToDomain", SMS.SendToDomain ?? "");
                    SQLCmd.Parameters.AddWithValue("SendToPhone", SMS.SendToPhone ?? "");
                    SQLCmd.Parameters.AddWithValue("SendFromUserName", SMS.SendFromUserName ?? "");
                    SQLCmd.Parameters.AddWithValue("SendFromDomain", SMS.SendFromDomain ?? "");
                    SQLCmd.Parameters.AddWithValue("SMS_ID", string.IsNullOrWhiteSpace(SMS.SMS_ID) ? System.DBNull.Value : (object)SMS.SMS_ID);
                    SQLCmd.Parameters.AddWithValue("Message", SMS.Message);
                    // The date parameters are typed DateTime explicitly, so a missing value is
                    // sent as DBNull rather than having its type inferred.
                    SQLCmd.Parameters.Add("@WhenSubmitted", System.Data.SqlDbType.DateTime).Value = SMS.WhenSubmitted;
                    SQLCmd.Parameters.Add("@SendStartTime", System.Data.SqlDbType.DateTime).Value = !SMS.SendStartTime.HasValue ? System.DBNull.Value : SMS.SendStartTime;
                    SQLCmd.Parameters.Add("@SendEndTime", System.Data.SqlDbType.DateTime).Value = !SMS.SendEndTime.HasValue ? System.DBNull.Value : SMS.SendEndTime;
                    SQLCmd.Parameters.Add("@WhenSent", System.Data.SqlDbType.DateTime).Value = !SMS.WhenSent.HasValue ? System.DBNull.Value : SMS.WhenSent;
                    return Convert.ToInt32(await SQLCmd.ExecuteScalarAsync());
                }
            }
        }

        /// <summary>
        /// Inserts one incoming-message row and links it to a student whose mobile phone matches
        /// any of four forms of the sender number. Returns the new row's identity.
        /// </summary>
        public async Task<int> Write2SMSReceiveLog(SMSSettings SMSSettings, ModemTypes ModemType, string PhoneNumber, string Message, string Status, DateTime ReceivedFromGateway)
        {
            // Four candidate forms are compared against MobilePhone with its spaces removed. With
            // code "45", length 8 and sender "4512345678": "4512345678", "12345678", "+4512345678"
            // and "004512345678".
            string StrippedSenderNumber = SMSStripLocalCountryCode(SMSSettings, PhoneNumber, false);
            string CountryCodedPhoneNumberPlus = "+" + PhoneNumber;
            string CountryCodedPhoneNumber00 = "00" + PhoneNumber;
            string SearchPhoneStr = @"
( 
(Replace(MobilePhone, ' ', '') = @PhoneNumber) 
Or (Replace(MobilePhone, ' ', '') = @StrippedSenderNumber) 
Or (Replace(MobilePhone, ' ', '') = @CountryCodedPhoneNumberPlus) 
Or (Replace(MobilePhone, ' ', '') = @CountryCodedPhoneNumber00) 
) 
";
            // Each subquery takes the first matching student. When no student matches, UserName
            // and SLI_ID are stored as NULL. The receive time written to the database comes from
            // the SQL server clock shifted by the instance offset.
            string SQLStr = $@"
Declare @GetDate As DateTime = SWITCHOFFSET(Convert(DatetimeOffset, GetUTCDate()), '{TimeZoneOffsetString}')

Insert Into SMSReceiveLog (ModemType, PhoneNumber, Message, Status, ReceivedFromGateway, WhenWritten2DB, UserName, SLI_ID)
Values ({(int)ModemType}, @PhoneNumber, @Message, @Status, @ReceivedFromGateway
, @GetDate
, (Select Top 1 StudieNr From Students Where {SearchPhoneStr})
, (Select Top 1 SLI_ID From Students Where {SearchPhoneStr})
)

SELECT Convert(int, SCOPE_IDENTITY()) As ID
";
            using (SqlConnection LocalSQLDBConnection = await Connect2SQLServer())
            {
                SqlCommand SQLCmd = new(SQLStr, LocalSQLDBConnection);
                SQLCmd.Parameters.AddWithValue("Message", Message);
                SQLCmd.Parameters.AddWithValue("Status", Status);
                SQLCmd.Parameters.AddWithValue("PhoneNumber", PhoneNumber);
                SQLCmd.Parameters.AddWithValue("StrippedSenderNumber", StrippedSenderNumber);
                SQLCmd.Parameters.AddWithValue("CountryCodedPhoneNumberPlus", CountryCodedPhoneNumberPlus);
                SQLCmd.Parameters.AddWithValue("CountryCodedPhoneNumber00", CountryCodedPhoneNumber00);
                SQLCmd.Parameters.AddWithValue("ReceivedFromGateway", ReceivedFromGateway);
                return Convert.ToInt32(await SQLCmd.ExecuteScalarAsync());
            }
        }

        /// <summary>
        /// Deletes one log row by its numeric ID.
        /// </summary>
        public async Task DeleteSMSLogEntry(long ID)
        {
            await SQLCommand(@"Delete SMSLog Where (ID = " + ID + ")");
        }

        /// <summary>
        /// Overwrites the retry counter of one log row.
        /// </summary>
        public async Task UpdateSMSLogRetries(int ID, int Retries)
        {
            await SQLCommand(@"Update SMSLog Set SendRetries = " + Retries + " Where (ID = " + ID + ")");
        }

        /// <summary>
        /// Runs one statement on a fresh connection that is disposed afterwards. Each SqlParameter
        /// can belong to only one command, so callers build new parameter objects for every call.
        /// </summary>
        private async Task SQLCommand(string SQLStr, params SqlParameter[] Parameters)
        {
            using (SqlConnection LocalSQLDBConnection = await Connect2SQLServer())
            {
                {
                    SqlCommand SQLCmd = new(SQLStr, LocalSQLDBConnection);
                    SQLCmd.Parameters.AddRange(Parameters);
                    await SQLCmd.ExecuteNonQueryAsync();
                }
            }
        }

        /// <summary>
        /// Reports whether text can be read as a number, a hex literal or a boolean. Examples:
        /// "12345" and " 1,234.5 " give true (invariant culture, any number style), "0x1F" and
        /// "&amp;HFF" give true as hex, "True" gives true, and "abc" or whitespace give false.
        /// </summary>
        public static bool IsNumeric(string expression)
        {
            if (string.IsNullOrWhiteSpace(expression))
            {
                return false;
            }
            else
            {
                if (expression != null)
                {
                    double d;
                    // NumberStyles.Any also allows surrounding whitespace, thousands separators,
                    // an exponent, parentheses and a leading or trailing sign, so " -1e3 " passes.
                    if (double.TryParse(expression, NumberStyles.Any, CultureInfo.InvariantCulture, out d))
                    {
                        return true;
                    }
                    else if (expression.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                    {
                        long l;
                        // The prefix is removed before parsing because AllowHexSpecifier accepts
                        // only the hex digits themselves. The value must fit in a long.
                        if (long.TryParse(expression.Substring("0x".Length), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out l))
                        {
                            return true;
                        }
                    }
                    else
                    {
                        if (expression.StartsWith("&H", StringComparison.OrdinalIgnoreCase))
                        {
                            long l;
                            if (long.TryParse(expression.Substring("&H".Length), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out l))
                            {
                                return true;
                            }
                        }
                    }
                }
                else
                {
                    double d;
                    if (double.TryParse(expression.ToString(), out d))
                    {
                        return true;
                    }
                }

                bool b = false;
                // Reached when no numeric form matched. "true" or "false" in any case still count
                // as numeric.
                if (bool.TryParse(expression.ToString(), out b))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
    }
}
