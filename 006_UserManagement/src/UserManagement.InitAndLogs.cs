/*
 * Sets up, logs and shuts down a UserManagement run. The parameterless constructor picks the
 * event-log source and script name. Init then reads the ini file (rewriting a version 0 file with
 * encrypted credentials) and opens the shared SQLDBConnection. Over that connection it loads the
 * encryption flag and salt, then the domain and mail accounts, which the lookup methods read
 * afterwards. Log lines go to a per-script file under a semaphore, and error text collects in
 * GlobalProgramErrorMailBody. CloseProgramAsync must come last: it closes the log file, copies its
 * text into JobLogs over the still-open connection, and then closes that connection.
 */
using Microsoft.Data.SqlClient;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

using UMS;
using UMS.Common;
using UMS.Data.Models.Helpers;


namespace UserManagement {
    public partial class UserManagement {
        /// <summary>
        /// Holds table names; nothing shown here adds to or reads it.
        /// </summary>
        public List<string> TablesCreated = new();

        public int MaxSQLStrSize = 270000000;
        public int MaxSQLRows = 15000;
        public int FetchRowCount = 5000;
        public int SkemaBegivenhed_IDMaxLength = 300;
        public int SkemaBegivenhed_ActivitiesMaxLength = 100;
        public int SkemaBegivenhed_CoursesMaxLength = 100;
        public int Grades_IDMaxLength = 300;

        /// <summary>
        /// Set from EncryptLogins by SetEncryptionSettings and passed with LoginSaltBytes to every
        /// encrypt and decrypt call, so values decode differently before and after Init has read
        /// it.
        /// </summary>
        public bool Encryption { get; set; } = false;
        /// <summary>
        /// Key passed to CryptVBS when WriteIniFile stores the SQL user name and password.
        /// </summary>
        public string EnCryptedKey = "ENCRYPTION_KEY_PLACEHOLDER";

        public Random rand = new();

        public List<ValuesFromTable> valuesFromTable = new();

        private bool SybaseRegistryCreated = false;

        public List<string> Parameters = new();

        public string UserAgent = "Mozilla/5.0 (Windows NT 6.3; WOW64; Trident/7.0; rv:11.0)";

        // Various Path on photo archive
        public string sPicHash = "PICTURE_HASH_PLACEHOLDER";

        public string GlobalProgramErrorMailBody = "";
        public string ScriptName = "";
        public string LogFilePostFix = "";
        /// <summary>
        /// Kept as a string so it can be joined to local numbers;
        /// GetSMSServerCountryCodeSettingsNoErrorHandling is called from Init after the ini file is
        /// read.
        /// </summary>
        public string CountryCode = "45";

        public int LocalNumberLength = 8;

        public string NotAllowedURLChars = "%[:;<>æøåÆØÅ/]%";
        public string NotAllowedMailNickNameChars = "[^0-9a-zA-Z!#$%&'*+-/=?^_`{}|~]";
        public string NotAllowedPowershellVarChars = "[^0-9a-zA-Z_?]";
        public string PageBreakStr = "<div class=\"pagebreak\" ></div>";
        public int ConnectionTimeOut = 15;
        public int CommandTimeOut = 1800;
        /// <summary>
        /// SQL fragment that starts with And, so it must follow an existing Where clause on a query
        /// that also joins ConfigurationTable. Dates are text in dd-MM-yyyy (style 105) and a null
        /// StartDato counts as today. A row passes when its start lies within
        /// ActivitiesCreateBeforeStart days ahead, its end equals Aktiviteter_SlutDato or is not
        /// past, and its end is null or no older than ActivitiesKeepAliveAfterEnd days. Example:
        /// with 7 days ahead allowed, a start 5 days away passes and one 10 days away does not.
        /// </summary>
        public string UsersOnActivityStr = @"
And (Convert(Date, IsNull(StartDato, Format(GetDate(), 'dd-MM-yyyy')), 105) <= DateAdd(Day, IsNull((Select ActivitiesCreateBeforeStart From ActivitySettings Where (ConfigurationTable.ActivitySettings_ID = ActivitySettings.ID)), 0), Convert(Date, GETDATE())))
And ((IsNull(SlutDato, '') = IsNull(Aktiviteter_SlutDato, '')) Or (Convert(Date, IsNull(SlutDato, Format(GetDate(), 'dd-MM-yyyy')), 105) >= Convert(Date, GETDATE())))
And ((SlutDato Is Null) Or (Convert(Date, SlutDato, 105) >= DateAdd(Day, -IsNull((Select ActivitiesKeepAliveAfterEnd From ActivitySettings Where (ConfigurationTable.ActivitySettings_ID = ActivitySettings.ID)), 0), Convert(Date, GETDATE()))))
";
        /// <summary>
        /// The four StudentsServer fields are filled by UserManagementINIFile, and Init throws when
        /// the server or database name is still empty.
        /// </summary>
        public string StudentsServer = "";
        public string StudentsServerDataBaseName = "";
        public string StudentsServerUser = "";
        public string StudentsServerPassword = "";
        /// <summary>
        /// Stays "0" unless the ini file carries a Version key; "0" makes UserManagementINIFile
        /// rewrite the file in encrypted form.
        /// </summary>
        public string INIfileVersion = "0";
        public bool SQLConnectionEncryption = false;
        public bool SQLConnectionTrustServerCertificate = false;
        public bool UseLogFile = true;

        public Product Product = Product.None;
        /// <summary>
        /// Field initializers run once when the object is built, so both offsets reflect the time
        /// zone at construction, not at each later use.
        /// </summary>
        public string TimeZoneOffsetString = DateTimeHelper.GetTimeZoneOffsetAsString();
        public TimeSpan TimeZoneOffset = DateTimeHelper.GetTimeZoneOffset();

        private string ProgramErrorString = "";

        /// <summary>
        /// Only registers EventSourceName under the Application log when it is missing. It sets
        /// none of Path, ScriptName, PathToIniFile or objEventLog. A call with no arguments binds
        /// to the parameterless constructor below, since C# prefers the overload that needs no
        /// default values.
        /// </summary>
        public UserManagement(bool EventSource = true, string EventSourceName = "") {
            if (EventSource && !string.IsNullOrWhiteSpace(EventSourceName)) {
                if (!EventLog.SourceExists(EventSourceName)) {
                    EventLog.CreateEventSource(EventSourceName, "Application");
                }
            }
        }

        public UserManagement() {
            // In Docker no event log or code pages are set up, and both file and SQL job logging
            // are turned off, so later log calls only collect error text.
            if (!InDocker) {
                objEventLog = new EventLog();
                // Registers the legacy code-page encodings, which .NET Core does not supply by
                // default.
                Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

                Path = AppContext.BaseDirectory;
                System.Reflection.Assembly EntryAssembly = System.Reflection.Assembly.GetEntryAssembly();
                if (EntryAssembly != null) {
                    ScriptName = EntryAssembly.Location;
                    // Strips the base directory from the assembly path, e.g. base C:\App\ and
                    // location C:\App\Sync.exe give Sync.exe, and the checks below then give Sync.
                    ScriptName = ScriptName.Remove(0, Path.Length);

                    // exe to remove
                    if (ScriptName.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
                    {
                        ScriptName = ScriptName.Remove(ScriptName.Length - 4);
                    }
                    // dll to remove
                    if (ScriptName.EndsWith(".dll", StringComparison.OrdinalIgnoreCase))
                    {
                        ScriptName = ScriptName.Remove(ScriptName.Length - 4);
                    }
                }

                // Web-server host processes, or an empty name, share one fixed event source and
                // skip the log file, since their process name says nothing about the calling
                // program.
                if (ScriptName.ToLower().Contains("webdev.webserver") || ScriptName.ToLower().Contains("w3wp") || ScriptName.ToLower().Contains("iisexpress") || string.IsNullOrWhiteSpace(ScriptName)) {
                    objEventLog.Source = "UMS UserManagement";
                    UseLogFile = false;
                } else {
                    // Each program gets its own source named "UMS " plus its script name, created
                    // on first run.
                    if (!EventLog.SourceExists("UMS " + ScriptName)) {
                        EventLog.CreateEventSource("UMS " + ScriptName, "Application");
                    }
                    objEventLog.Source = "UMS " + ScriptName;
                }

                // The ini file is looked for in the program's own folder unless Init is given
                // another path.
                PathToIniFile = Path;
            } else {
                UseLogFile = false;
                SaveToSQLLog = false;
            }
        }

        /// <summary>
        /// Calling again after a successful Init is a no-op while the shared connection is still
        /// open.
        /// </summary>
        public async Task Init(string PathToIniFile = "") {
            if (SQLDBConnection != null) {
                if (SQLDBConnection.State == ConnectionState.Open) {
                    return;
                }
            }
            if (!string.IsNullOrWhiteSpace(PathToIniFile)) {
                // A folder gets a trailing backslash so "UserManagement.ini" can be appended
                // later; a path ending in .ini is left as a file path.
                if ((PathToIniFile.Substring(PathToIniFile.Length - 1, 1) != "\\") && !PathToIniFile.EndsWith(".ini", StringComparison.OrdinalIgnoreCase)) {
                    PathToIniFile += "\\";
                }
                // After the step above only a bare file name such as Custom.ini can lack a
                // backslash; it becomes Path + "Custom.ini".
                if (!PathToIniFile.Contains('\\')) {
                    PathToIniFile = Path + PathToIniFile;
                }
                this.PathToIniFile = PathToIniFile;
            }

            // The log file is opened before the ini file is read, so startup failures below can
            // still be logged; its name depends only on Path, ScriptName and LogFilePostFix.
            CreateLogFile();
            await Write2LogFileAsync("Program Starting", "", false);

            // File.ReadAllLines throws when the ini file is missing, and that exception leaves
            // Init.
            UserManagementINIFile();
            if (StudentsServer == "" || StudentsServerDataBaseName == "") {
                throw new Exception("No SQL Server Or databasename specified");
            }

            // This becomes the shared connection used by every settings read below and by the job
            // log at close.
            SQLDBConnection = await Connect2SQLServerNoErrorHandlingAsync();

            //Workaround to handle SQLDB first run - table doesn't exist yet
            if (!await DoesTableExist("Table_DatabaseInformation"))
            {
                return;
            }

            // Without this column Encryption keeps its current value and LoginSaltBytes is not set
            // here, so stored passwords are read with those earlier values.
            if (await DoesColumnExistInTableAsync("Table_DatabaseInformation", "EncryptLogins")) {
                await SetEncryptionSettings();
            }

            // The settings are read one after the other: they share the one SQL connection
            this.DomainAccounts = await GetDomainAccounts();
            // Mail accounts are loaded after domain accounts; each domain account carries its own
            // MailAccount copy built from the join, not one taken from this list.
            this.MailAccounts = await GetMailAccounts();
            await GetSMSServerCountryCodeSettingsNoErrorHandling();
        }

        /// <summary>
        /// Reads key = value lines; keys are matched case-insensitively, and unknown keys, blank
        /// lines and lines without "=" are skipped.
        /// </summary>
        public void UserManagementINIFile() {
            // These are reset so a file without Version or Encryption keys counts as version 0
            // without encryption instead of keeping values from an earlier read.
            INIfileVersion = "0";
            SQLConnectionEncryption = false;

            string[] IniLines;
            if (PathToIniFile.EndsWith(".ini", StringComparison.OrdinalIgnoreCase)) {
                IniLines = File.ReadAllLines(PathToIniFile, Encoding.UTF8);
            } else {
                IniLines = File.ReadAllLines(PathToIniFile + "UserManagement.ini", Encoding.UTF8);
            }

            foreach (string Pair in IniLines) {
                if (!string.IsNullOrWhiteSpace(Pair)) {
                    if (Pair.Contains("=".ToString())) {
                        // Splitting into at most two parts keeps any later "=" inside the value,
                        // e.g. "SQLPassword = a=b" gives key SQLPassword and value a=b.
                        string[] Part = Pair.Split(new string[] { "=" }, 2, StringSplitOptions.None);

                        string Key = Part[0].Trim();
                        string Value = Part[1].Trim();

                        switch (Key.ToLower()) {
                            case "sqlserver":
                                StudentsServer = Value;
                                break;
                            case "databasename":
                                StudentsServerDataBaseName = Value;
                                break;
                            case "sqluser":
                                StudentsServerUser = Value;
                                break;
                            case "sqlpassword":
                                StudentsServerPassword = Value;
                                break;
                            case "version":
                                INIfileVersion = Value;
                                break;
                            case "encryption":
                                // Convert.ToBoolean accepts only True or False in any case and
                                // throws FormatException on anything else, including an empty
                                // value.
                                SQLConnectionEncryption = Convert.ToBoolean(Value);
                                break;
                            case "trustservercertificate":
                                SQLConnectionTrustServerCertificate = Convert.ToBoolean(Value);
                                break;
                        }
                    }
                }
            }

            switch (INIfileVersion) {
                case "0":
                    // A version 0 file holds plain credentials; it is rewritten encrypted as
                    // version 1, while the fields keep the plain values just read.
                    WriteIniFile(StudentsServer, StudentsServerDataBaseName, StudentsServerUser, StudentsServerPassword, SQLConnectionEncryption, SQLConnectionTrustServerCertificate);
                    break;
                case "1":
                    // A version 1 file holds encoded credentials, which are passed through
                    // DeCryptPasswordFromDBString; any other version string leaves the values as
                    // read.
                    StudentsServerUser = DeCryptPasswordFromDBString(StudentsServerUser);
                    StudentsServerPassword = DeCryptPasswordFromDBString(StudentsServerPassword);
                    break;
            }
        }

        /// <summary>
        /// Overwrites the whole ini file with the same keys UserManagementINIFile parses. Only user
        /// name and password are encoded, and the booleans are written as True or False so
        /// Convert.ToBoolean reads them back. The Encryption parameter hides the Encryption
        /// property inside this method.
        /// </summary>
        public void WriteIniFile(string Servername, string Database, string UserName, string Password, bool Encryption, bool TrustServerCertificate) {
            UserName = EnCryptPasswordToDBString(CryptVBS(UserName, EnCryptedKey));
            Password = EnCryptPasswordToDBString(CryptVBS(Password, EnCryptedKey));

            StreamWriter MyStreamWriter;
            if (PathToIniFile.EndsWith(".ini", StringComparison.OrdinalIgnoreCase)) {
                MyStreamWriter = new StreamWriter(PathToIniFile, false, Encoding.UTF8);
            } else {
                MyStreamWriter = new StreamWriter(PathToIniFile + "UserManagement.ini", false, Encoding.UTF8);
            }
            MyStreamWriter.WriteLine("SQLServer = " + Servername);
            MyStreamWriter.WriteLine("DatabaseName = " + Database);
            MyStreamWriter.WriteLine("SQLUser = " + UserName);
            MyStreamWriter.WriteLine("SQLPassword = " + Password);
            MyStreamWriter.WriteLine("Version = 1");
            MyStreamWriter.WriteLine("Encryption = " + Encryption.ToString());
            MyStreamWriter.WriteLine("TrustServerCertificate = " + TrustServerCertificate.ToString());
            MyStreamWriter.Close();
        }

        /// <summary>
        /// With no argument, CallerMemberName fills in the calling member's name, so log entries
        /// can name their method without a literal.
        /// </summary>
        public string GetActualAsyncMethodName([CallerMemberName] string name = null) => name;

        public async Task SetEncryptionSettings() {
            string SQLStr = "Select EncryptLogins, EncryptionSalt From Table_DatabaseInformation";

            SqlCommand SQLCmd = new(SQLStr, SQLDBConnection);
            // Runs on the shared connection, so Init must have opened it first.
            SqlDataReader myReader = await SQLCmd.ExecuteReaderAsync();

            if (!myReader.HasRows) {
                myReader.Close();
                return;
            }

            // Only the first row is read; a null EncryptLogins makes the bool cast throw.
            myReader.Read();
            Encryption = (bool)myReader["EncryptLogins"];
            // The salt text is stored as its UTF-8 bytes, which every later GetDecryptedValue and
            // SetEncryptedValue call uses.
            LoginSaltBytes = Encoding.UTF8.GetBytes(myReader["EncryptionSalt"].ToString());

            myReader.Close();
        }

        public async Task CloseProgramAsync() {
            // The log file is closed first: this writes the final line and releases the writer's
            // handle, so WriteToJobLogs can open the file for reading and store it complete. The
            // SQL connection is closed last because the job log insert still needs it.
            await CloseLogFileAsync();
            await JobLogs();
            CloseSQLConnections();
        }

        public void CloseProgram() {
            // Runs on the thread pool so the awaits inside do not need the caller's
            // synchronization context while the caller blocks on the result.
            Task task = Task.Run(async () => await CloseProgramAsync());
            task.GetAwaiter().GetResult();
        }

        public void CloseSQLConnections() {
            // A null or already closed connection is left alone, so calling this twice is
            // harmless.
            if (SQLDBConnection != null) {
                if (SQLDBConnection.State == ConnectionState.Open) {
                    SQLDBConnection.Close();
                }
            }
        }

        public async Task<List<DomainAccount>> GetDomainAccounts() {
            List<DomainAccount> DomainAccountsList = new();

            // The mail columns and join are added only when DomainAccounts has MailAccount_ID, so
            // the same code reads older schemas without that column.
            bool MailIDColumnExists = await DoesColumnExistInTableAsync("DomainAccounts", "MailAccount_ID");
            string SQLStr = $@"
Select DomainAccounts.*
{(MailIDColumnExists ? @"
, MailAccounts.Mail_ID, MailAccounts.Description As MailAccounts_Description, MailAccounts.MailAccountUserName, MailAccounts.MailAccountPassword, MailAccounts.MailAccountMailServer
, MailAccounts.MailAccountFrom, MailAccounts.MailAccountTo
, MailAccounts.PortNumber, MailAccounts.UseSSL, MailAccounts.MailProvider, MailAccounts.UseGraph
" : ""
)}
From DomainAccounts
{(MailIDColumnExists ? "Left Join MailAccounts On MailAccounts.Mail_ID = DomainAccounts.MailAccount_ID" : "")}
Order By Description
";
            SqlCommand SQLCmd = new(SQLStr, SQLDBConnection);
            SQLCmd.CommandTimeout = CommandTimeOut;

            DataSet TempDataset = new();
            SqlDataAdapter da = new(SQLCmd);

            // SqlDataAdapter.Fill is synchronous, so it runs on a thread-pool thread instead of
            // blocking the caller.
            await Task.Run(() => da.Fill(TempDataset));

            foreach (DataRow Row in TempDataset.Tables[0].Rows) {
                // The domain is stored lower-cased. Null ShowOnWeb or DomainAccounts_ID values
                // make the casts throw.
                var domainAccount = new DomainAccount {
                    ID = (int)Row["DomainAccounts_ID"],
                    Description = Row["description"].ToString(),
                    Domain = Row["Domain"].ToString().ToLower(),
                    Username = Row["DomainUser"].ToString(),
                    DisplayNameOnWeb = Row["DisplayNameOnWeb"].ToString(),
                    ShowOnWeb = (bool)Row["ShowOnWeb"]
                };

                try
                {
                    // Only a WrongCertificatePrivateKey failure is swallowed, leaving Password
                    // unset for that account; every other UMSException is rethrown.
                    domainAccount.Password = GetDecryptedValue(Row["DomainPassword"].ToString());
                }
                catch (UMSException ex)
                {
                    if (ex.ExceptionCode != UMSExceptionCode.WrongCertificatePrivateKey)
                    {
                        throw;
                    }
                }

                // The left join yields null mail columns for accounts without a mail account, so a
                // MailAccount is built only when the link is set.
                if (MailIDColumnExists && Row["MailAccount_ID"] != DBNull.Value)
                {
                    domainAccount.MailAccount = new MailAccount
                    {
                        ID = (int)Row["Mail_ID"],
                        Description = Row["MailAccounts_Description"].ToString(),
                        MailAccountFrom = Row["MailAccountFrom"].ToString(),
                        MailAccountTo = Row["MailAccountTo"].ToString(),
                        MailServer = Row["MailAccountMailServer"].ToString(),
                        MailServerUserName = Row["MailAccountUserName"].ToString(),
                        PortNumber = (int)Row["PortNumber"],
                        UseSSL = (bool)Row["UseSSL"],
                        UseGraph = (bool)Row["UseGraph"],
                        MailProvider = (MailProvider)Row["MailProvider"]
                    };

                    try
                    {
                        domainAccount.MailAccount.MailServerPassword = GetDecryptedValue(Row["MailAccountPassword"].ToString());
                    }
                    catch (UMSException ex)
                    {
                        if (ex.ExceptionCode != UMSExceptionCode.WrongCertificatePrivateKey)
                        {
                            throw;
                        }
                    }
                }

                // Accounts keep the Description order of the query.
                DomainAccountsList.Add(domainAccount);
            }
            return DomainAccountsList;
        }

        /// <summary>
        /// Searches the list Init loaded, without going to the database; it returns null when no ID
        /// matches.
        /// </summary>
        public DomainAccount GetDomainAccount(int ID) {
            return DomainAccounts.FirstOrDefault(x => x.ID == ID);
        }

        public DomainAccount GetDomainAccount(string domain) {
            // Matches the domain case-insensitively; with duplicates, the first in Description
            // order wins.
            return DomainAccounts.FirstOrDefault(x => x.Domain.Equals(domain, StringComparison.OrdinalIgnoreCase));
        }

        public async Task<List<MailAccount>> GetMailAccounts() {
            List<MailAccount> MailAccountsList = new();

            string SQLStr = "SELECT * From MailAccounts Order By Description";

            SqlCommand SQLCmd = new(SQLStr, SQLDBConnection);
            SQLCmd.CommandTimeout = CommandTimeOut;

            DataSet TempDataset = new();
            SqlDataAdapter da = new(SQLCmd);

            await Task.Run(() => da.Fill(TempDataset));

            foreach (DataRow Row in TempDataset.Tables[0].Rows)
            {
                MailAccount MailAccount = new()
                {
                    ID = (int)Row["Mail_ID"],
                    Description = Row["Description"].ToString(),
                    MailAccountFrom = Row["MailAccountFrom"].ToString(),
                    MailAccountTo = Row["MailAccountTo"].ToString(),
                    MailServer = Row["MailAccountMailServer"].ToString(),
                    MailServerUserName = Row["MailAccountUserName"].ToString(),
                    PortNumber = (int)Row["PortNumber"],
                    UseSSL = (bool)Row["UseSSL"],
                    MailProvider = (MailProvider)Row["MailProvider"]
                };

                try
                {
                    MailAccount.MailServerPassword = GetDecryptedValue(Row["MailAccountPassword"].ToString());
                }
                catch (UMSException ex)
                {
                    if (ex.ExceptionCode != UMSExceptionCode.WrongCertificatePrivateKey)
                    {
                        throw;
                    }
                }

                // UseGraph is read only when the column exists, so tables without it leave
                // UseGraph at its default instead of throwing.
                if (TempDataset.Tables[0].Columns.Contains("UseGraph"))
                {
                    MailAccount.UseGraph = (bool)Row["UseGraph"];
                }

                MailAccountsList.Add(MailAccount);
            }

            return MailAccountsList;
        }

        /// <summary>
        /// Looks up the list Init loaded and returns null when no ID matches.
        /// </summary>
        public MailAccount GetMailAccount(int ID) {
            return MailAccounts.FirstOrDefault(x => x.ID == ID);
        }

        /// <summary>
        /// Depends on Encryption and LoginSaltBytes from SetEncryptionSettings, so values read
        /// before Init decode with whatever those held then.
        /// </summary>
        public string GetDecryptedValue(string encryptedText) {
            return UMS.Data.Utilities.EncryptDecrypt.GetDecryptedValue(Encryption, LoginSaltBytes, encryptedText);
        }

        public string SetEncryptedValue(string Text) {
            return UMS.Data.Utilities.EncryptDecrypt.SetEncryptedValue(Encryption, LoginSaltBytes, Text);
        }

        /// <summary>
        /// With no name given, it looks for other copies of this program. The count starts at 2
        /// because the current process matches its own name. With a name given, one match is
        /// enough. Example: two processes named Sync while ScriptName is Sync returns true, and one
        /// returns false.
        /// </summary>
        public bool CheckIfProgramIsRunning(string ProgramToCheckFor = "") {
            int CheckAmount = 0;
            int TrueValue = 2;

            Process[] localByName = System.Diagnostics.Process.GetProcesses();
            if (!string.IsNullOrWhiteSpace(ProgramToCheckFor)) {
                TrueValue = 1;
                ProgramToCheckFor = ProgramToCheckFor.ToLower();
            } else {
                ProgramToCheckFor = ScriptName.ToLower();
            }

            foreach (Process p in localByName) {
                // Process names carry no extension, which matches how the constructor strips .exe
                // and .dll from ScriptName.
                if (p.ProcessName.Equals(ProgramToCheckFor, StringComparison.OrdinalIgnoreCase)) {
                    CheckAmount++;
                    if (CheckAmount == TrueValue) {
                        return true;
                    }
                }
            }
            return false;
        }

        private async Task JobLogs() {
            // The insert reads the log file from disk, so it is skipped when file logging is off
            // (Docker, web hosts or a failed CreateLogFile) or SQL logging is disabled.
            if (SaveToSQLLog && UseLogFile) {
                if (SQLDBConnection != null) {
                    if (SQLDBConnection.State == ConnectionState.Open) {
                        await WriteToJobLogs();
                    }
                }
            }
        }

        public string HasErrorStr = "";
        public DateTime ProgramStartTime = DateTime.Now;

        /// <summary>
        /// Stores the whole run log with its timing and error text as one JobLogs row.
        /// </summary>
        private async Task WriteToJobLogs() {
            bool HasErrors = false;
            DateTime EndTime = DateTime.Now;
            TimeSpan ElapsedTime = EndTime.Subtract(ProgramStartTime);
            string OccuredErrors = null;
            // Must build the same name as CreateLogFile, e.g. ScriptName Sync with LogFilePostFix
            // Nightly reads "Sync Nightly.Log".
            StreamReader sr = new(Path + ScriptName + (string.IsNullOrWhiteSpace(LogFilePostFix) ? "" : " " + LogFilePostFix) + ".Log", Encoding.Default);
            string LogFile = sr.ReadToEnd();
            sr.Close();

            // A run counts as failed when either error text is non-blank; the stored text is
            // GlobalProgramErrorMailBody, then a new line and HasErrorStr when that is set.
            if (!string.IsNullOrWhiteSpace(GlobalProgramErrorMailBody) || !string.IsNullOrWhiteSpace(HasErrorStr)) {
                HasErrors = true;
                OccuredErrors = GlobalProgramErrorMailBody + (!string.IsNullOrWhiteSpace(HasErrorStr) ? Environment.NewLine + HasErrorStr : "");
            }

            string SQLStr = @"
Declare @GetDate As DateTime = SWITCHOFFSET(Convert(DatetimeOffset, GetUTCDate()), '" + DateTimeHelper.GetTimeZoneOffsetAsString() + @"')

Insert Into JobLogs (ProgramName, RunDate, RunStart, RunEnd, ElapsedSeconds, Log, HasErrors, OccuredErrors) Values 
(@ScriptName, @GetDate, @ProgramStartTime, @EndTime, @ElapsedSeconds, @LogFile, @HasErrors, @OccuredErrors) 
";
            List<SqlParameter> sqlparams = new()
            {
                new SqlParameter("ScriptName", ScriptName),
                new SqlParameter("ProgramStartTime", ProgramStartTime),
                new SqlParameter("EndTime", EndTime),
                new SqlParameter("ElapsedSeconds", Math.Ceiling(ElapsedTime.TotalSeconds)),
                new SqlParameter("LogFile", LogFile),
                new SqlParameter("HasErrors", HasErrors)
            };

            if (OccuredErrors == null) {
                // A parameter whose Value is null is treated as not supplied, so DBNull is passed
                // to store SQL NULL.
                sqlparams.Add(new SqlParameter("OccuredErrors", DBNull.Value));
            } else {
                sqlparams.Add(new SqlParameter("OccuredErrors", OccuredErrors));
            }

            await SQLCommandAsync(SQLStr, 1800, sqlparams);
        }

        public bool SaveToSQLLog = true;
        /// <summary>
        /// Opens the log anew for each run, overwriting the previous file, as UTF-8 with a
        /// byte-order mark.
        /// </summary>
        public void CreateLogFile() {
            // UseLogFile is false in Docker, so the early return also keeps the catch below from
            // writing to an event log that was never created.
            if (!UseLogFile) {
                return;
            }
            try {
                LogFile = new StreamWriter(Path + ScriptName + (string.IsNullOrWhiteSpace(LogFilePostFix) ? "" : " " + LogFilePostFix) + ".Log", false, new UTF8Encoding(true));
            } catch (Exception ex) {
                // On failure, file logging is turned off for the rest of the run; from then on
                // only error text is collected, and no job log is written at close.
                UseLogFile = false;
                objEventLog.WriteEntry("(" + GetActualAsyncMethodName("CreateLogFile") + ") " + ScriptName + " Error" + Environment.NewLine + string.Join(Environment.NewLine, ex), EventLogEntryType.Error);
            }
        }

        public StreamWriter LogFile = null;
        private readonly SemaphoreSlim Write2LogFileAsyncLock = new(1);
        /// <summary>
        /// Writes one line: the timestamp, " - " and the header, then three tabs and Str when Str
        /// is non-blank. When file logging is off, only error text is kept.
        /// </summary>
        public async Task Write2LogFileAsync(string StrHeader, string Str = "", bool SetError = false) {
            if (!UseLogFile) {
                // Error text is collected only when SetError is set and Str is non-blank, the same
                // rule as in the file branch below.
                if (SetError && !string.IsNullOrWhiteSpace(Str)) {
                    GlobalProgramErrorMailBody = GlobalProgramErrorMailBody + StrHeader + "\t\t\t" + Str + Environment.NewLine;
                }
                return;
            }
            // After CloseLogFileAsync the writer is null, so later calls write nothing.
            if (LogFile == null) {
                return;
            }

            // StreamWriter does not support concurrent writes, so the semaphore lets one call
            // write a whole entry before the next starts, and lines never interleave.
            await Write2LogFileAsyncLock.WaitAsync();
            try {
                // Null characters are removed so they cannot end up in the text file or in the log
                // text stored in JobLogs.
                await LogFile.WriteAsync(DateTime.Now.ToString() + " - " + StrHeader.Replace("\0", ""));
                if (!string.IsNullOrWhiteSpace(Str)) {
                    Str = Str.Replace("\0", "");
                    if (!string.IsNullOrWhiteSpace(StrHeader)) {
                        await LogFile.WriteAsync("\t\t\t");
                    }
                    await LogFile.WriteLineAsync(Str);
                    if (SetError) {
                        GlobalProgramErrorMailBody = GlobalProgramErrorMailBody + StrHeader + "\t\t\t" + Str + Environment.NewLine;
                    }
                } else {
                    await LogFile.WriteLineAsync();
                }
                // Flushing after each entry keeps the file current if the process dies and before
                // WriteToJobLogs reads it.
                await LogFile.FlushAsync();
            } finally {
                Write2LogFileAsyncLock.Release();
            }
        }

        public async Task CloseLogFileAsync() {
            if (!UseLogFile || LogFile == null) {
                return;
            }
            // The closing line goes through the same locked path, so it lands after any entry
            // still being written.
            await Write2LogFileAsync("Program Finished Running", "", false);
            LogFile.Close();
            LogFile.Dispose();
            // Clearing the field makes later writes and closes return early instead of using a
            // disposed writer.
            LogFile = null;
        }

        public void Write2LogFile(string StrHeader, string Str = "", bool SetError = false) {
            // Blocks until the write is done, on a thread-pool thread so that no synchronization
            // context is needed.
            Task task = Task.Run(async () => await Write2LogFileAsync(StrHeader, Str, SetError));
            task.GetAwaiter().GetResult();
        }

        public void CloseLogFile() {
            Task task = Task.Run(async () => await CloseLogFileAsync());
            task.GetAwaiter().GetResult();
        }

        /// <summary>
        /// Collects text in a StringBuilder; nothing shown here writes to or reads it.
        /// </summary>
        private readonly StringBuilder SQLDBConnection_Messages = new();

        /// <summary>
        /// Loads one merge-list template and fills in its tags for the given users; it returns an
        /// empty string when the ID has no row or the chosen template is blank.
        /// </summary>
        public async Task<string> GenerateWelcomeLetterV2(string[] UserNames, int ID, string Aktivitet, bool FutureUsers, bool ShowSSN, bool ShowEmployeeSSN, bool CSVExport, bool ITRule, int LanguageID, string ServerURL, string SLI_ID, UMS.Common.SortOrder Sort, MergeLetterOptions Options) {
            int CanBeUsedOnUserType = 0;
            string HTMLCodeFromDB = "HTMLCode";

            string HTMLCode;
            // Uses its own connection, disposed when the block ends even on an early return, so
            // the work does not touch the shared SQLDBConnection.
            using (var LocalSQLDBConnection = await Connect2SQLServerNoErrorHandlingAsync())
            {
                string SQLStr = $"Select * From ActivitiesWebMergeLists Where (ID = {ID})";
                SqlCommand SQLCmd = new(SQLStr, LocalSQLDBConnection)
                {
                    CommandTimeout = CommandTimeOut
                };
                using (SqlDataReader myReader = await SQLCmd.ExecuteReaderAsync())
                {
                    if (!myReader.HasRows)
                    {
                        return "";
                    }
                    myReader.Read();

                    CanBeUsedOnUserType = (int)myReader["CanBeUsedOnUserType"];

                    // Language selection applies only with ITRule; otherwise the HTMLCode column
                    // is always used.
                    if (ITRule)
                    {
                        // LanguageID 0 picks HTMLCodeDK and 1 picks HTMLCode; any other value
                        // keeps HTMLCode.
                        switch (LanguageID)
                        {
                            case 0:
                                HTMLCodeFromDB = "HTMLCodeDK";
                                break;
                            case 1:
                                HTMLCodeFromDB = "HTMLCode";
                                break;
                        }

                        // When the requested language has no template, the first language
                        // GetITRuleLanguages returns for this ID is used instead.
                        if (myReader[HTMLCodeFromDB].ToString() == "")
                        {
                            LanguageID = Convert.ToInt32((await GetITRuleLanguages(ID))[0]);
                            switch (LanguageID)
                            {
                                case 0:
                                    HTMLCodeFromDB = "HTMLCodeDK";
                                    break;
                                case 1:
                                    HTMLCodeFromDB = "HTMLCode";
                                    break;
                            }
                        }
                    }
                    HTMLCode = myReader[HTMLCodeFromDB].ToString();
                    if (string.IsNullOrWhiteSpace(HTMLCode))
                    {
                        return "";
                    }
                }
            }

            // Tag replacement runs after the connection is disposed, since everything it needs
            // from the row has been read.
            return await ReplaceVariablesTags(HTMLCode, UserNames, SLI_ID, Aktivitet, FutureUsers, CSVExport, ShowSSN, ShowEmployeeSSN, ServerURL, Sort, Options.IncludePageBreaks, CanBeUsedOnUserType, Options);
        }
        /// <summary>
        /// Allows one holder at a time, so code that waits on it runs strictly one after another.
        /// </summary>
        private SemaphoreSlim GetValueFromStudentsTableAsyncLock = new(1, 1);
    }
}
