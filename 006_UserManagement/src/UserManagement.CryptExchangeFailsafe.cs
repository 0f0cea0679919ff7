/*
 * Gathers persistence, PowerShell-script and failsafe helpers that mostly run on the shared
 * SQLDBConnection. SaveToDB turns a list of SqlParameters into an insert or update whose column
 * names are the parameter names. Stored passwords are held as space-separated character codes and
 * decoded with the XOR routine CryptVBS. Other helpers raise WCF endpoint limits, build Exchange
 * remote-session and retry script text, and map ExchangeSetting values to and from their display
 * strings. The rest maintain the ExportUserInfoToAdminSystems and Failsafe tables, split quoted
 * text into fields and lines, and serialize JSON.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Linq;
using System.Drawing;
using System.Management;
using System.Security.Cryptography.X509Certificates;
using UMS.Common;
using System.DirectoryServices;
using System.Collections;
using Microsoft.Data.SqlClient;
using System.ServiceModel.Description;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Data.Common;
using System.Security.Cryptography;
using System.Xml.Serialization;
using System.IO;
using System.DirectoryServices.ActiveDirectory;
using System.Threading.Tasks;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Net;
using System.Xml.Xsl;
using Microsoft.Win32;

namespace UserManagement
{
    public partial class UserManagement
    {
        public async Task<int> SaveToDB(int ID, String TableName, List<SqlParameter> SqlParameters, bool UpdateFirstRow = false)
        {
            var IDField = GetTableIDColumn(TableName);

            SqlCommand SQLCmd;
            var SQLStr = "";

            // With UpdateFirstRow and no ID, the ID of the first row the server returns (there is
            // no ORDER BY) is used, so a table holding one settings row is updated instead of
            // growing. An empty table falls through to insert.
            if (UpdateFirstRow && ID == 0)
            {
                SQLStr = "Select " + IDField + " From " + TableName;
                SQLCmd = new SqlCommand(SQLStr, SQLDBConnection);

                var myReader = await SQLCmd.ExecuteReaderAsync();
                if (myReader.HasRows)
                {
                    myReader.Read();
                    ID = Convert.ToInt32(myReader[IDField]);
                }
                myReader.Close();
            }

            if (ID == 0)
            {
                // For parameters A and B this builds "Insert Into [T] ([A], [B])", then "Values
                // (@A, @B)", then SELECT Convert(int, SCOPE_IDENTITY()) As ID. Substring(...,
                // Length - 2) removes the trailing ", ".
                SQLStr = "Insert Into [" + TableName + "] (";
                foreach (SqlParameter Item in SqlParameters)
                {
                    SQLStr = SQLStr + "[" + Item.ParameterName + "], ";
                }
                SQLStr = SQLStr.Substring(0, SQLStr.Length - 2) + ")\r\n" + "Values\r\n" + "(";
                foreach (SqlParameter Item in SqlParameters)
                {
                    SQLStr = SQLStr + "@" + Item.ParameterName + ", ";
                }
                SQLStr = SQLStr.Substring(0, SQLStr.Length - 2) + ")\r\n";
                SQLStr = SQLStr + "SELECT Convert(int, SCOPE_IDENTITY()) As ID" + "\r\n";
            }
            else
            {
                // For example, ID 5 gives "Update [T] Set [A] = @A, [B] = @B Where (IDField = 5)",
                // with the ID written directly into the text.
                SQLStr = "Update [" + TableName + "] Set ";
                foreach (SqlParameter Item in SqlParameters)
                    SQLStr = SQLStr + "[" + Item.ParameterName + "] = @" + Item.ParameterName + ", ";
                SQLStr = SQLStr.Substring(0, SQLStr.Length - 2) + "\r\n" + " Where (" + IDField + " = " + ID + ")";
            }
            SQLCmd = new SqlCommand();
            // The caller's SqlParameter objects are changed in place and attached to this command.
            // A null value becomes DBNull.Value, and a Bitmap becomes its bytes in the bitmap's
            // own raw format, typed as Image. An object already attached to another command's
            // parameter collection cannot be added here.
            foreach (SqlParameter Item in SqlParameters)
            {
                if (Item.Value == null)
                {
                    Item.Value = DBNull.Value;
                }
                else
                {
                    if (Item.Value.GetType() == typeof(Bitmap))
                    {
                        //bitmap To bytes

                        System.IO.MemoryStream ms = new System.IO.MemoryStream();
                        ((System.Drawing.Bitmap)Item.Value).Save(ms, ((System.Drawing.Bitmap)Item.Value).RawFormat);
                        var bytes = ms.ToArray();

                        Item.Value = bytes;
                        Item.SqlDbType = SqlDbType.Image;
                    }
                }
                SQLCmd.Parameters.Add(Item);
            }

            SQLCmd.Connection = SQLDBConnection;
            SQLCmd.CommandText = SQLStr;
            // On the insert path the scalar result is the identity value from the trailing SELECT.
            if (ID == 0)
            {
                ID = Convert.ToInt32(await SQLCmd.ExecuteScalarAsync());
            }
            else
            {
                await SQLCmd.ExecuteNonQueryAsync();
            }
            return ID;
        }

        /// <summary>
        /// Returns false when the table does not exist or has no rows. "Top 1 1" only tests whether
        /// any row exists.
        /// </summary>
        public async Task<bool> DoesAnyTimeTableBlocksExist()
        {

            if (!await DoesTableExist("SkemaBrikkerNewEntries")) //Not ready for SchedulingImport to use..
                return false;
            
            var SQLStr = "Select Top 1 1 From SkemaBrikkerNewEntries";

            {
                var SqlCmd = new SqlCommand(SQLStr, SQLDBConnection) { CommandTimeout = CommandTimeOut };
                var MyReader = await SqlCmd.ExecuteReaderAsync();
                if (!MyReader.HasRows)
                {
                    MyReader.Close();
                    return false;
                }
                MyReader.Close();
            }


            return true;
        }

        /// <summary>
        /// Writes each character as its decimal code, separated by single spaces, so "Ab" becomes
        /// "65 98". No key is applied here.
        /// </summary>
        public string EnCryptPasswordToDBString(string Password)
        {
            string EnCryptPasswordStr = "";
            var Len = Password.Length;

            for (int i = 0; i < Len; i++)
            {
                EnCryptPasswordStr = EnCryptPasswordStr + " " + (int)Password[i];
            }

            EnCryptPasswordStr = EnCryptPasswordStr.Trim();

            return EnCryptPasswordStr;
        }
        /// <summary>
        /// Turns the space-separated codes back into characters and then XORs them with
        /// EnCryptedKey through CryptVBS. Blank input returns "". A code that is not an integer
        /// throws FormatException.
        /// </summary>
        public string DeCryptPasswordFromDBString(string EnCryptedPassword)
        {
            string Text = "";

            if (string.IsNullOrWhiteSpace(EnCryptedPassword))
            {
                return Text;
            }

            var AsciiTextArray = EnCryptedPassword.Trim().Split(new string[] { " " }, StringSplitOptions.None);

            foreach (string Item in AsciiTextArray)
            {
                Text = Text + ((char)Convert.ToInt32(Item));
            }

            return CryptVBS(Text, EnCryptedKey);
        }
        /// <summary>
        /// XORs each character with one key character. The key counter moves forward 2 per
        /// character and the key is read at (Ktr + 1) % flen. With a key length of 4, Ktr runs 2,
        /// 0, 2, 0, so key positions 3, 1, 3, 1 are used. Because XOR undoes itself, the same call
        /// both encodes and decodes. An empty key with non-empty Text divides by zero.
        /// </summary>
        public String CryptVBS(String Text, String Key)
        {
            int i, flen;

            int Ktr = 0;

            int iKey;
            int iText;

            char CryptChar;

            String CryptStr = "";


            flen = Key.Length;


            for (i = 0; i < Text.Length; i++)
            {
                Ktr = (Ktr + 2) % flen;

                iText = Text[i];
                iKey = Key[(Ktr + 1) % flen];

                CryptChar = (char)(iText ^ iKey);

                CryptStr = CryptStr + CryptChar;
            }

            return CryptStr;
        }
        /// <summary>
        /// Raises message and buffer limits to Int32.MaxValue and sets send and receive timeouts to
        /// TimeOut minutes. This covers BasicHttpBinding, BasicHttpsBinding, WSHttpBindingBase and
        /// CustomBinding with an HTTP or HTTPS transport; any other binding throws. Each
        /// operation's serializer limit is then raised by ConfigureClientEndPoint.
        /// </summary>
        public void UpdateEndPointSettings(ServiceEndpoint EndPoint, int TimeOut)
        {
            var basicHttpBinding = EndPoint.Binding as BasicHttpBinding;
            if (basicHttpBinding != null)
            {
                basicHttpBinding.MaxReceivedMessageSize = Int32.MaxValue;
                basicHttpBinding.MaxBufferPoolSize = Int32.MaxValue;
                basicHttpBinding.MaxBufferSize = Int32.MaxValue;
                basicHttpBinding.SendTimeout = TimeSpan.FromMinutes(TimeOut);
                basicHttpBinding.ReceiveTimeout = TimeSpan.FromMinutes(TimeOut);

            }

            var basicHttpsBinding = EndPoint.Binding as BasicHttpsBinding;
            if (basicHttpsBinding != null)
            {
                basicHttpsBinding.MaxReceivedMessageSize = Int32.MaxValue;
                basicHttpsBinding.MaxBufferPoolSize = Int32.MaxValue;
                basicHttpsBinding.SendTimeout = TimeSpan.FromMinutes(TimeOut);
                basicHttpsBinding.ReceiveTimeout = TimeSpan.FromMinutes(TimeOut);
            }

            var ws = EndPoint.Binding as WSHttpBindingBase;
            if (ws != null)
            {
                ws.MaxReceivedMessageSize = Int32.MaxValue;
                ws.MaxBufferPoolSize = Int32.MaxValue;
                ws.SendTimeout = TimeSpan.FromMinutes(TimeOut);
                ws.ReceiveTimeout = TimeSpan.FromMinutes(TimeOut);
            }

            var customBinding = EndPoint.Binding as CustomBinding;
            if (customBinding != null)
            {
                // The transport element's exact type is compared, so a subclass of either
                // transport element goes to the throwing branch. The error message names the type
                // of the first binding element.
                if (customBinding.Elements.Find<TransportBindingElement>()?.GetType() == typeof(HttpTransportBindingElement))
                {
                    customBinding.Elements.Find<TransportBindingElement>().MaxBufferPoolSize = Int32.MaxValue;
                    customBinding.Elements.Find<TransportBindingElement>().MaxReceivedMessageSize = Int32.MaxValue;
                }
                else if (customBinding.Elements.Find<TransportBindingElement>()?.GetType() == typeof(HttpsTransportBindingElement))
                {
                    customBinding.Elements.Find<HttpsTransportBindingElement>().MaxBufferPoolSize = Int32.MaxValue;
                    customBinding.Elements.Find<HttpsTransportBindingElement>().MaxReceivedMessageSize = Int32.MaxValue;
                    customBinding.Elements.Find<HttpsTransportBindingElement>().MaxBufferSize = Int32.MaxValue;
                }
                else
                {
                    throw new Exception("transport binding element not supported. Transport binding type = " + customBinding.Elements[0].GetType().ToString());
                }
                EndPoint.Binding.SendTimeout = new TimeSpan(0, TimeOut, 0);
                EndPoint.Binding.ReceiveTimeout = new TimeSpan(0, TimeOut, 0);
            }

            // Throws when none of the four casts matched, so unsupported bindings are never
            // changed silently.
            if (basicHttpBinding == null && basicHttpsBinding == null && ws == null &&
                customBinding == null)
            {
                throw new Exception("Binding type not supported. Binding type = " + EndPoint.Binding.GetType().ToString());
            }

            ConfigureClientEndPoint(EndPoint);
        }

        /// <summary>
        /// Lifts MaxItemsInObjectGraph on every operation that has a DataContractSerializer
        /// behavior, so large object graphs can be deserialized. Operations without that behavior
        /// are skipped.
        /// </summary>
        private void ConfigureClientEndPoint(ServiceEndpoint EndPoint)
        {
            foreach (OperationDescription op in EndPoint.Contract.Operations)
            {
                var dataContractBehavior =
                            op.Behaviors.Find<DataContractSerializerOperationBehavior>() as DataContractSerializerOperationBehavior;
                if (dataContractBehavior != null)
                {
                    dataContractBehavior.MaxItemsInObjectGraph = Int32.MaxValue;
                }
            }
        }

        /// <summary>
        /// Wraps Command in a PowerShell try/catch and compares $error.count before and after, so
        /// non-terminating errors also count as failure. Double quotes are removed from the name so
        /// it can sit inside the quoted Write-Error message. With SetSuccess, $Success_&lt;cleaned
        /// name&gt; is set to 'True' first and set to 'False' in the catch.
        /// </summary>
        public string MakeEchangeCommandString(string Command, string ObjectName, Boolean SetSuccess)
        {
            var ObjectNameStr = ObjectName;
            ObjectNameStr = ObjectNameStr.Replace("\"", "");

            var RelStr = "\r\n" + (SetSuccess ? "$Success_" + CleanPowershellVarName(ObjectName) + " = 'True'" : "") + "\r\nTry\r\n" +
                         "{\r\n" +
                         "\t$ErrorCount = $error.count" +
                         "\r\n    " + Command +
                         "\r\n\tIf ($ErrorCount -lt $error.count)\r\n" +
                         "\t{\r\n" +
                         "\t\tthrow $error[$error.count].Exception\r\n" +
                         "\t}" +
                         "\r\n\r\n" +
                         "}\r\n" +
                         "Catch\r\n" +
                         "{\r\n" +
                         "    Write-Error -Message \"Objectname = " + ObjectNameStr + " - $_\" -ErrorAction Continue" +
                         "\r\n    " + (SetSuccess ? "$Success_" + CleanPowershellVarName(ObjectName) + " = 'False'" : "") + "\r\n" +
                         "}\r\n";

            return RelStr;
        }

        /// <summary>
        /// Retries Command up to Retries times with 5-second sleeps. With the default of 50 this
        /// means at most 49 sleeps, about 245 seconds. With Check4Success the loop runs only when
        /// the flag from MakeEchangeCommandString is 'True', so both must use the same ObjectName
        /// and the command block must come first in the script.
        /// </summary>
        public string MakeExchangeRetryString(string Command, string ObjectName, Boolean Check4Success, int Retries = 50)
        {
            var ObjectNameStr = ObjectName;
            ObjectNameStr = ObjectNameStr.Replace("\"", "");

            var RelStr = "\r\n" +
                         "#Wait for object to be found\r\n" + (Check4Success ? "If ($Success_" + CleanPowershellVarName(ObjectName) + " -eq 'True') {" : "") + "\r\n" +
                         "    $Retrycount = 1\r\n" +
                         "    $Stoploop = $false\r\n" +
                         "    Do\r\n" +
                         "    {\r\n" +
                         "\r\n" +
                         "        Try\r\n" +
                         "        {\r\n" +
                         "            " + Command + "\r\n" +
                         "            $Stoploop = $true\r\n" +
                         "        }\r\n" +
                         "        Catch\r\n" +
                         "        {\r\n" +
                         "            If ($Retrycount -eq " + Retries + ")\r\n" +
                         "            {\r\n" +
                         "                Write-Error -Message \"Objectname = " + ObjectNameStr + " - $_\" -ErrorAction Continue\r\n" +
                         "                $Stoploop = $true\r\n" +
                         "            }\r\n" +
                         "            Else\r\n" +
                         "            {\r\n" +
                         "                Start-Sleep -Seconds 5\r\n" +
                         "                $Retrycount = $Retrycount + 1\r\n" +
                         "            }\r\n" +
                         "        }\r\n" +
                         "    }\r\n" +
                         "    While ($Stoploop -eq $false)\r\n" + (Check4Success ? "}" : "") + "\r\n";

            return RelStr;
        }

        /// <summary>
        /// Converts the display string with GetExchangeSetting and then uses the enum overload
        /// below.
        /// </summary>
        public string GetExchangeServer(string ExchangesSetting, ExchangeServerRoleType ExchangeServerRoleType, string Domain)
        {
            return GetExchangeServer(GetExchangeSetting(ExchangesSetting), ExchangeServerRoleType, Domain);
        }
        public string GetExchangeServer(ExchangeSetting ExchangesServerVersion, ExchangeServerRoleType ExchangeServerRoleType, string Domain)
        {
            // Folds every mail variant into its base version, so the AD lookup uses only the
            // version. Values not listed here, such as Office365, pass through unchanged.
            switch (ExchangesServerVersion)
            {
                case ExchangeSetting.Exchange2010:
                case ExchangeSetting.Exchange2010_External_Mail:
                case ExchangeSetting.Exchange2010_Private_Mail:
                case ExchangeSetting.Exchange2010_Remote_Mailbox:
                    ExchangesServerVersion = ExchangeSetting.Exchange2010;
                    break;
                case ExchangeSetting.Exchange2013:
                case ExchangeSetting.Exchange2013_External_Mail:
                case ExchangeSetting.Exchange2013_Private_Mail:
                case ExchangeSetting.Exchange2013_Remote_Mailbox:
                    ExchangesServerVersion = ExchangeSetting.Exchange2013;
                    break;
                case ExchangeSetting.Exchange2016:
                case ExchangeSetting.Exchange2016_External_Mail:
                case ExchangeSetting.Exchange2016_Private_Mail:
                case ExchangeSetting.Exchange2016_Remote_Mailbox:
                    ExchangesServerVersion = ExchangeSetting.Exchange2016;
                    break;
                case ExchangeSetting.Exchange2019:
                case ExchangeSetting.Exchange2019_External_Mail:
                case ExchangeSetting.Exchange2019_Private_Mail:
                case ExchangeSetting.Exchange2019_Remote_Mailbox:
                    ExchangesServerVersion = ExchangeSetting.Exchange2019;
                    break;
            }

            var DomainE = Connect2Domain(Domain);

            var MyADService = new Utilities.AD();

            var RelStr = MyADService.GetExchangeServerNew(Domain, DomainE, ExchangeServerRoleType, ExchangesServerVersion);

            // When no server is found, the message is logged only when UseLogFile is set, and ""
            // is returned. A server that is found is always written to the log.
            if (string.IsNullOrEmpty(RelStr))
            {
                if (UseLogFile)
                {
                    Write2LogFile("No " + GetExchangeSetting(ExchangesServerVersion) + " server found in domain = " + Domain, "");
                }
                return "";
            }
            Write2LogFile("Using Exchange server = " + RelStr, "");
            return RelStr;
        }


        public string BuildExchangeConnectionString(string UserName, string Password, string Domain, string ExchangeDNS)
        {

            var CredentialVariableStr = " -Credential $ConnectionCred";
            var RelStr = new StringBuilder();



            if (!string.IsNullOrWhiteSpace(Domain))
            {
                Domain = Domain + "\\";
            }

            if (!string.IsNullOrWhiteSpace(UserName))
            {
                RelStr.Append("\r\n$password = ConvertTo-SecureString -String '" + Password.Replace("'", "''") + "' -AsPlainText -Force\r\n" +
                               "$ConnectionCred = New-Object -typename System.Management.Automation.PSCredential -argumentlist \"" + Domain + UserName + "\", $Password\r\n");
            }
            else
            {
                CredentialVariableStr = "";
            }

            RelStr.Append("\r\n$Session = New-PSSession -ConfigurationName Microsoft.Exchange -ConnectionUri http://" + ExchangeDNS + "/powershell -AllowRedirection" + CredentialVariableStr + "\r\n" +
                          "If ($Session -eq $null){exit}\r\n" +
                          "set-ExecutionPolicy remotesigned -Force\r\n" +
                          "Import-PSSession $Session -AllowClobber -DisableNameChecking\r\n");

            return RelStr.ToString();
        }
        /// <summary>
        /// Maps display text to the enum, ignoring case. Empty or unknown text gives
        /// Microsoft_Office_365, while "office 365" gives the separate member Office365. This is
        /// the reverse of the overload below, so Microsoft_Office_365 survives a round trip through
        /// "".
        /// </summary>
        public ExchangeSetting GetExchangeSetting(string ExchangeVersion)
        {
            switch (ExchangeVersion.ToLower())
            {
                case "":
                    return ExchangeSetting.Microsoft_Office_365;
                case "exchange 2010":
                    return ExchangeSetting.Exchange2010;
                case "exchange 2010 - external mail":
                    return ExchangeSetting.Exchange2010_External_Mail;
                case "exchange 2010 - private mail":
                    return ExchangeSetting.Exchange2010_Private_Mail;
                case "exchange 2010 - remote mailbox":
                    return ExchangeSetting.Exchange2010_Remote_Mailbox;
                case "exchange 2013":
                    return ExchangeSetting.Exchange2013;
                case "exchange 2013 - external mail":
                    return ExchangeSetting.Exchange2013_External_Mail;
                case "exchange 2013 - private mail":
                    return ExchangeSetting.Exchange2013_Private_Mail;
                case "exchange 2013 - remote mailbox":
                    return ExchangeSetting.Exchange2013_Remote_Mailbox;
                case "office 365":
                    return ExchangeSetting.Office365;
                case "exchange 2016":
                    return ExchangeSetting.Exchange2016;
                case "exchange 2016 - external mail":
                    return ExchangeSetting.Exchange2016_External_Mail;
                case "exchange 2016 - private mail":
                    return ExchangeSetting.Exchange2016_Private_Mail;
                case "exchange 2016 - remote mailbox":
                    return ExchangeSetting.Exchange2016_Remote_Mailbox;
                case "exchange 2019":
                    return ExchangeSetting.Exchange2019;
                case "exchange 2019 - external mail":
                    return ExchangeSetting.Exchange2019_External_Mail;
                case "exchange 2019 - private mail":
                    return ExchangeSetting.Exchange2019_Private_Mail;
                case "exchange 2019 - remote mailbox":
                    return ExchangeSetting.Exchange2019_Remote_Mailbox;
                default:
                    {
                        return ExchangeSetting.Microsoft_Office_365;
                    }
            }
        }
        /// <summary>
        /// Maps the enum back to display text. Microsoft_Office_365 and any unlisted value give "".
        /// </summary>
        public string GetExchangeSetting(ExchangeSetting ExchangeSetting)
        {
            switch (ExchangeSetting)
            {
                case ExchangeSetting.Microsoft_Office_365:
                    return "";
                case ExchangeSetting.Exchange2010:
                    return "Exchange 2010";
                case ExchangeSetting.Exchange2010_External_Mail:
                    return "Exchange 2010 - External mail";
                case ExchangeSetting.Exchange2010_Private_Mail:
                    return "Exchange 2010 - Private mail";
                case ExchangeSetting.Exchange2010_Remote_Mailbox:
                    return "Exchange 2010 - Remote mailbox";
                case ExchangeSetting.Exchange2013:
                    return "Exchange 2013";
                case ExchangeSetting.Exchange2013_External_Mail:
                    return "Exchange 2013 - External mail";
                case ExchangeSetting.Exchange2013_Private_Mail:
                    return "Exchange 2013 - Private mail";
                case ExchangeSetting.Exchange2013_Remote_Mailbox:
                    return "Exchange 2013 - Remote mailbox";
                case ExchangeSetting.Office365:
                    return "Office 365";
                case ExchangeSetting.Exchange2016:
                    return "Exchange 2016";
                case ExchangeSetting.Exchange2016_External_Mail:
                    return "Exchange 2016 - External mail";
                case ExchangeSetting.Exchange2016_Private_Mail:
                    return "Exchange 2016 - Private mail";
                case ExchangeSetting.Exchange2016_Remote_Mailbox:
                    return "Exchange 2016 - Remote mailbox";
                case ExchangeSetting.Exchange2019:
                    return "Exchange 2019";
                case ExchangeSetting.Exchange2019_External_Mail:
                    return "Exchange 2019 - External mail";
                case ExchangeSetting.Exchange2019_Private_Mail:
                    return "Exchange 2019 - Private mail";
                case ExchangeSetting.Exchange2019_Remote_Mailbox:
                    return "Exchange 2019 - Remote mailbox";
                default:
                    {
                        return "";
                    }
            }
        }
    

        public async Task Populate_ExportUserInfoToAdminSystems()
        {
            // One batch copies every pending row (AdminSystems_ID and UserType NULL) whose
            // username is in Students and whose template configuration either has account settings
            // or one of four admin systems with all required fields filled. It takes
            // AdminSystems_ID and UserType from Students and stamps each copy with UTC time
            // shifted to @TimeZoneOffset. The delete then removes every pending row, including
            // those that were not copied.
            var SQLStr = $"\r\nDeclare @GetDate As DateTime = SWITCHOFFSET(Convert(DatetimeOffset, GetUTCDate()), @TimeZoneOffset)\r\n\r\nInsert Into ExportUserInfoToAdminSystems (DateTimeStamp, UserName, AdminSystems_ID, UserType, WorkPhoneNumber, PrivateMobilePhone, PhoneNumber, PrivateMail, WorkMobilePhone, WorkMail, OtherInfo, ExtraField1)\r\n\r\nSelect Distinct @GetDate As DateTimeStamp, ExportUserInfoToAdminSystems.UserName, Students.AdminSystems_ID, Students.UserType\r\n, ExportUserInfoToAdminSystems.WorkPhoneNumber, ExportUserInfoToAdminSystems.PrivateMobilePhone, ExportUserInfoToAdminSystems.PhoneNumber, ExportUserInfoToAdminSystems.PrivateMail, ExportUserInfoToAdminSystems.WorkMobilePhone, ExportUserInfoToAdminSystems.WorkMail, ExportUserInfoToAdminSystems.OtherInfo\r\n, ExportUserInfoToAdminSystems.ExtraField1\r\n\r\nFrom ExportUserInfoToAdminSystems\r\nJoin Students On (ExportUserInfoToAdminSystems.username = Students.StudieNr)\r\nJoin ConfigurationTable On (Students.TemplateNumber = ConfigurationTable.Number)\r\n\r\nWhere\r\n(\r\n\r\n(ConfigurationTable.UNICAccountSettings_ID Is Not Null)  -- Easy or SIS\r\n\r\n--************ Lectio ************\r\nOr ConfigurationTable.Number In (\r\nSelect ConfigurationTable.Number \r\nFrom ConfigurationTable\r\nJoin GetUsers On GetUsers.ID = ConfigurationTable.GetUsers_ID\r\nJoin AdminServers On AdminServers.ID = GetUsers.AdminServers_ID\r\nWhere\r\n(AdminServers.AdminSystems_ID = {(int)AdminSystems.Lectio})\r\nAnd (GetUsers.ExportUserInfoToAdminSystems = 'True')\r\n)\r\n--************ Lectio ************\r\n\r\n--************ Ludus ************\r\nOr ConfigurationTable.Number In (\r\nSelect ConfigurationTable.Number \r\nFrom ConfigurationTable\r\nJoin GetUsers On GetUsers.ID = ConfigurationTable.GetUsers_ID\r\nJoin AdminServers On AdminServers.ID = GetUsers.AdminServers_ID\r\nWhere\r\n(AdminServers.AdminSystems_ID = {(int)AdminSystems.Ludus_Webservice})\r\nAnd (URL <> '')\r\nAnd (WebserviceUserName <> '') And (WebservicePassword <> '')\r\n)\r\n--************ Ludus ************\r\n\r\n\r\n--************ esas ************\r\nOr ConfigurationTable.Number In (\r\nSelect ConfigurationTable.Number \r\nFrom ConfigurationTable\r\nJoin GetUsers On GetUsers.ID = ConfigurationTable.GetUsers_ID\r\nJoin AdminServers On AdminServers.ID = GetUsers.AdminServers_ID\r\nWhere\r\n(AdminServers.AdminSystems_ID = {(int)AdminSystems.esas})\r\nAnd (UserName <> '')\r\nAnd (Password <> '')\r\nAnd (CertificateFile <> '')\r\nAnd (CertificatePassword <> '')\r\n)\r\n--************ esas ************\r\n\r\n\r\n--************ KMD Studica ************\r\nOr ConfigurationTable.Number In (\r\nSelect ConfigurationTable.Number \r\nFrom ConfigurationTable\r\nJoin GetUsers On GetUsers.ID = ConfigurationTable.GetUsers_ID\r\nJoin AdminServers On AdminServers.ID = GetUsers.AdminServers_ID\r\nWhere\r\n(AdminServers.AdminSystems_ID = {(int)AdminSystems.Uddannelse_og_Forskning})\r\nAnd (UserName <> '')\r\nAnd (WebserviceUserName <> '')\r\nAnd (WebservicePassword <> '')\r\nAnd (InstitutionNumbers <> '')\r\n)\r\n--************ KMD Studica ************\r\n\r\n)\r\n\r\nAnd (ExportUserInfoToAdminSystems.AdminSystems_ID Is Null)\r\nAnd (ExportUserInfoToAdminSystems.UserType Is Null)\r\n\r\n\r\nDelete ExportUserInfoToAdminSystems\r\nWhere\r\n(ExportUserInfoToAdminSystems.AdminSystems_ID Is Null)\r\nAnd (ExportUserInfoToAdminSystems.UserType Is Null)\r\n";

            var SQLCmd = new SqlCommand(SQLStr, SQLDBConnection);
            SQLCmd.CommandTimeout = CommandTimeOut;
            SQLCmd.Parameters.AddWithValue("@TimeZoneOffset", (object)TimeZoneOffsetString ?? DBNull.Value);
            await SQLCmd.ExecuteNonQueryAsync();


        }
        public async Task CleanUp_ExportUserInfoToAdminSystems()
        {
            // Deletes rows whose admin system is not one of the five listed, and rows whose
            // username is no longer a StudieNr in Students.
            var SQLStr = $"\r\nDelete ExportUserInfoToAdminSystems\r\nWhere\r\n(IsNull(ExportUserInfoToAdminSystems.AdminSystems_ID, '') Not In (\r\n{(int)AdminSystems.Brugeradministration},\r\n{(int)AdminSystems.Microsoft_Office_365},\r\n{(int)AdminSystems.Lectio},\r\n{(int)AdminSystems.Ludus_Webservice},\r\n{(int)AdminSystems.Uddannelse_og_Forskning}\r\n))\r\n\r\nDelete ExportUserInfoToAdminSystems Where (UserName Not In (Select StudieNr From Students))\r\n";

            var SqlCmd = new SqlCommand(SQLStr, SQLDBConnection);
            SqlCmd.CommandTimeout = CommandTimeOut;
            await SqlCmd.ExecuteNonQueryAsync();
        }

        /// <summary>
        /// Reads the failsafe flag for the program: 0 and 2 allow a run and 1 blocks it. Any other
        /// value or an empty Failsafe table gives false. The value is cast to int, so the column
        /// must hold int values.
        /// </summary>
        public async Task<bool> Failsafe_GetAllow2Run(UMSPrograms UMSProgram)
        {
            bool Allow2Run = false;
            string ProgramStr = "";

            switch (UMSProgram)
            {
                case UMSPrograms.GetStudents:
                    ProgramStr = "GetStudentsAllow2Run";
                    break;
            }

            var SQLStr = "Select " + ProgramStr + " From Failsafe";
            {
                var SQLCmd = new SqlCommand(SQLStr, SQLDBConnection);
                SQLCmd.CommandTimeout = CommandTimeOut;
                var MyReader = await SQLCmd.ExecuteReaderAsync();
                if (MyReader.HasRows)
                {
                    MyReader.Read();

                    switch ((int)MyReader[ProgramStr])
                    {
                        case 0: //Storing within timelimits
                            Allow2Run = true;
                            break;
                        case 1: //Storing is too fast, other program is hanging!
                            Allow2Run = false;
                            break;
                        case 2: //Storing was too fast, other program has finished, now sending instructions to read arrayed queue 
                            Allow2Run = true;
                            break;
                    }

                }
                else
                {
                    Allow2Run = false;
                }
                MyReader.Close();
            }

            return Allow2Run;
        }
        public async Task Failsafe_SetAllow2Run(UMSPrograms UMSProgram, int Status)
        {
            string ProgramStr = "";

            switch (UMSProgram)
            {
                case UMSPrograms.GetStudents:
                    ProgramStr = "GetStudentsAllow2Run";
                    break;
            }


            // There is no WHERE clause, so the flag is set on every row of Failsafe. Status is
            // written as quoted text and converted by the server.
            var SQLStr = $"Update Failsafe Set {ProgramStr} = '{Status}'";

            var SQLCmd = new SqlCommand(SQLStr, SQLDBConnection);
            SQLCmd.CommandTimeout = CommandTimeOut;
            await SQLCmd.ExecuteNonQueryAsync();
        }

        /// <summary>
        /// Adds a log row with the program's enum name. A null ErrorText is stored as NULL.
        /// </summary>
        public async Task Failsafe_InsertLog(UMSPrograms UMSProgram, string ErrorText)
        {
            var SQLStr = "Insert Into FailSafe_Log (UMSProgram, ErrorText) Values (@UMSProgram, @ErrorText) \r\n";

            var SQLCmd = new SqlCommand(SQLStr, SQLDBConnection);
            SQLCmd.CommandTimeout = CommandTimeOut;
            SQLCmd.Parameters.AddWithValue("@UMSProgram", UMSProgram.ToString());
            SQLCmd.Parameters.AddWithValue("@ErrorText", (object)ErrorText ?? DBNull.Value);
            await SQLCmd.ExecuteNonQueryAsync();
        }


        /// <summary>
        /// Splits on the delimiter only outside the qualifier; qualifiers stay in the fields. With
        /// delimiter "," and qualifier '"', a,"b,c",d gives [a, "b,c", d]. A trailing delimiter
        /// adds an empty last field, so "a," gives [a, ""]. An empty expression gives null.
        /// lastDelimiter = i + 1 skips exactly one character past the delimiter.
        /// </summary>
        public string[] SplitLine(string expression, string delimiter, string qualifier, bool ignoreCase)
        {
            bool inQualifier = false;
            int lastDelimiter = 0;
            ArrayList retVal = new ArrayList();
            String[] strReturn;

            for (int i = 0; i < expression.Length; i++)
            {
                if (qualifier != null && string.Compare(expression.Substring(i, qualifier.Length), qualifier, ignoreCase) == 0)
                {
                    inQualifier = !inQualifier;
                }
                else if (!inQualifier && delimiter != null && string.Compare(expression.Substring(i, delimiter.Length), delimiter, ignoreCase) == 0)
                {
                    retVal.Add(expression.Substring(lastDelimiter, i - lastDelimiter));
                    lastDelimiter = i + 1;
                }
            }

            if (lastDelimiter < expression.Length || (delimiter != null && expression.EndsWith(delimiter, StringComparison.Ordinal)))
            {
                retVal.Add(expression.Substring(lastDelimiter));
            }

            if (retVal.Count == 0)
            {
                return null;
            }

            else
            {
                strReturn = new string[retVal.Count];
                retVal.CopyTo(strReturn);
                return strReturn;
            }
        }

        /// <summary>
        /// Returns the next line from SourceStr at StartIndex and moves StartIndex past it. Two
        /// characters are examined per pass. A line ends at "\r\n" or "\n\r" only outside the quote
        /// character given as delimiter, which toggles InQuote. For example, "ab\r\ncd" gives "ab"
        /// (index 4), then "cd" (index 6), then null. Only a trailing "\r\n" is removed.
        /// </summary>
        public string ReadNextLine(System.Text.StringBuilder SourceStr, ref int StartIndex, string delimiter)
        {
            string Chr;
            string Chr1 = "";
            int InQuote = 0;

            StringBuilder RelStr = new StringBuilder();

            if (SourceStr.Length == 0)
            {
                return null;
            }

            while (StartIndex != SourceStr.Length)
            {
                Chr = SourceStr[StartIndex].ToString();

                if (Chr == delimiter)
                {
                    if (InQuote == 0)
                    {
                        InQuote = 1;
                    }
                    else
                    {
                        InQuote = 0;
                    }

                }


                RelStr.Append(Chr);
                StartIndex = StartIndex + 1;
                if ((((Chr == "\r" && Chr1 == "\n") && InQuote == 0) || ((Chr1 == "\r" && Chr == "\n") && InQuote == 0)) || StartIndex == SourceStr.Length)
                {
                    break;
                }
                Chr1 = SourceStr[StartIndex].ToString();

                if (Chr1 == delimiter)
                {
                    if (InQuote == 0)
                    {
                        InQuote = 1;
                    }
                    else
                    {
                        InQuote = 0;
                    }

                }

                RelStr.Append(Chr1);
                StartIndex = StartIndex + 1;
                if (((Chr == "\r" && Chr1 == "\n") && InQuote == 0) || StartIndex == SourceStr.Length)
                {
                    break;
                }
            }
            if (RelStr.Length == 0 && StartIndex == SourceStr.Length)
            {
                return null;
            }

            {
                Chr = RelStr.ToString();
                if (Chr.Length >= 2 && Chr.Substring(Chr.Length - 2) == "\r\n")
                {
                    Chr = Chr.Substring(0, Chr.Length - 2);
                }

                return Chr;
            }

        }

        /// <summary>
        /// Indented output with null properties left out. A new options object is built on every
        /// call.
        /// </summary>
        public string ConvertObjectToJsonString(object objectToConvert)
        {
            return ConvertObjectToJsonString(
                objectToConvert,
                new JsonSerializerOptions
                {
                    WriteIndented = true,
                    DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
                }
            );
        }

        public string ConvertObjectToJsonString(object objectToConvert, JsonSerializerOptions jsonSerializerOptions)
        {
            return JsonSerializer.Serialize(objectToConvert, jsonSerializerOptions);
        }

        /// <summary>
        /// Returns true when every character is a Unicode digit, '+', '-', or '.' when
        /// AllowDecimalPoint is set. Signs and points are accepted at any position and in any
        /// number. An empty string returns true.
        /// </summary>
        public bool IsNumber(string expression, bool AllowDecimalPoint = true)
        {
            foreach (char C in expression)
            {
                if (char.IsNumber(C) || C == '+' || C == '-') continue;
                else if (AllowDecimalPoint && C == '.') continue;
                else return false;
            }
            return true;
        }
    }
}
