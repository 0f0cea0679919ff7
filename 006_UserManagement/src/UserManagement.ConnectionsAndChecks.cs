/*
 * Manages SQL Server connectivity and assorted runtime checks for the UserManagement partial
 * class. Connection strings are built from instance settings and opened as fresh connections for
 * one-off work, while settings, metadata and student lookups run on the shared SQLDBConnection.
 * Type-mapping helpers turn .NET types into SQL column definitions, bare SQL type names or
 * SqlDbType values. Process helpers count, match by command line or kill instances of a program,
 * defaulting to ScriptName. GetValueFromStudentsTable keeps per-query result sets in
 * valuesFromTable, guarded by GetValueFromStudentsTableAsyncLock, so each query shape hits the
 * database once per instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Data;
using Microsoft.Data.SqlClient;
using UMS;
using UMS.Common;
using Utilities;
using Exception = System.Exception;
using System.Threading;
using System.Threading.Tasks;
using System.DirectoryServices;
using UMS.Data.Controllers;
using UMS.Metadata;


namespace UserManagement
{
    public partial class UserManagement
    {
        /// <summary>
        /// Builds the connection string from instance settings and throws when the server or
        /// database name is an empty string. Application Name is wrapped in double quotes and falls
        /// back to ScriptName when CallerName is blank.
        /// </summary>
        private string GenerateConnectionString(bool MarsEnabled, string CallerName)
        {
			if (this.StudentsServer == "")
				throw new Exception("SQL Server not specified");

			if (this.StudentsServerDataBaseName == "")
				throw new Exception("Databasename not specified");

			string ConnectionString = $"Server=tcp:{this.StudentsServer};Database={this.StudentsServerDataBaseName};Connection Timeout={this.ConnectionTimeOut};TrustServerCertificate={this.SQLConnectionTrustServerCertificate};MultipleActiveResultSets={MarsEnabled};Encrypt={this.SQLConnectionEncryption};Application Name={"\"" + (string.IsNullOrWhiteSpace(CallerName) ? this.ScriptName : CallerName) + "\""}";

			// A non-empty StudentsServerUser selects SQL authentication. Single quotes in the user
			// and password are doubled so the quoted values stay intact, so O'Brien is written as
			// 'O''Brien'. An empty user switches to integrated Windows authentication instead.
			if (this.StudentsServerUser != "")
				ConnectionString += $";UID='{this.StudentsServerUser.Replace("'", "''")}';PWD='{this.StudentsServerPassword.Replace("'", "''")}'";
			else
				ConnectionString += ";Trusted_Connection=Yes";
			return ConnectionString;
		}

        /// <summary>
        /// The public overload always turns MARS on, so several readers can be open on one
        /// connection at the same time.
        /// </summary>
        public string GenerateConnectionString(string CallerName = "")
		{
			return GenerateConnectionString(true, CallerName);
		}

        /// <summary>
        /// Runs the async open on the thread pool and blocks on it, so no caller synchronization
        /// context is captured. GetAwaiter().GetResult() rethrows the original exception rather
        /// than an AggregateException. The caller owns the returned open connection and must
        /// dispose it.
        /// </summary>
        public SqlConnection Connect2SQLServerNoErrorHandling(string CallerName = "")
        {
            var result = Task.Run(() => Connect2SQLServerNoErrorHandlingAsync(CallerName));
            return result.GetAwaiter().GetResult();
        }

        /// <summary>
        /// Opens a new MARS-enabled connection. Any failure from the connection string check or
        /// from OpenAsync reaches the caller unchanged. The caller disposes the connection.
        /// </summary>
        public async Task<SqlConnection> Connect2SQLServerNoErrorHandlingAsync(string CallerName = "")
        {
			SqlConnection NewSQLDBConnection = new(GenerateConnectionString(CallerName));
            await NewSQLDBConnection.OpenAsync();
			return NewSQLDBConnection;
        }

        /// <summary>
        /// Same as the overload above, but the caller chooses whether MARS is on.
        /// </summary>
        public async Task<SqlConnection> Connect2SQLServerAsync(bool MarsEnabled = true, string CallerName = "")
        {
			SqlConnection NewSQLDBConnection = new(GenerateConnectionString(MarsEnabled, CallerName));
            await NewSQLDBConnection.OpenAsync();
			return NewSQLDBConnection;
        }

        /// <summary>
        /// Blocking wrapper that runs the async batch on the thread pool and waits for it to
        /// finish.
        /// </summary>
        public void PerformSQLNewConnectionNoErrorHandling(StringBuilder Str, bool UseTransaction = false)
        {
            Task.Run(async () => await PerformSQLNewConnectionNoErrorHandlingAsync(Str, UseTransaction)).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Executes the text gathered in Str on its own connection and then empties Str, so the
        /// same builder can collect the next batch. An empty builder returns at once and writes no
        /// log lines. If execution throws, Str is left as it was, because Clear only runs after
        /// success.
        /// </summary>
        public async Task PerformSQLNewConnectionNoErrorHandlingAsync(StringBuilder Str, bool UseTransaction = false)
        {
            if (Str.Length == 0)
                return;

            await Write2LogFileAsync("Insert start");

            using (var LocalSQLDBConnection = await Connect2SQLServerNoErrorHandlingAsync())
            {
                string SQLStr = Str.ToString();
                // With UseTransaction the batch runs inside TRY/CATCH, so a failing statement
                // rolls back everything before it. THROW then passes the error on to
                // ExecuteNonQueryAsync. The semicolon before COMMIT ends the last user statement
                // in case it has no terminator.
                if (UseTransaction)
                    SQLStr = "BEGIN TRY BEGIN TRANSACTION " + Environment.NewLine + SQLStr + Environment.NewLine + "; COMMIT TRANSACTION; END TRY BEGIN CATCH IF @@TRANCOUNT > 0 ROLLBACK TRANSACTION; THROW; END CATCH;";
                // Uses CommandTimeOut for this command; SqlCommand's default timeout would
                // otherwise apply.
                SqlCommand SQLCmd = new SqlCommand(SQLStr, LocalSQLDBConnection) {CommandTimeout = CommandTimeOut};
                await SQLCmd.ExecuteNonQueryAsync();
            }
            await Write2LogFileAsync("Insert stop");
            Str.Clear();
        }

        /// <summary>
        /// Clears the captured messages, then subscribes to InfoMessage on the shared connection.
        /// Each Add should be paired with a Remove, because calling Add twice subscribes twice and
        /// every message is then appended twice.
        /// </summary>
        public void SQLDBConnection_Add_InfoHandler()
        {
	        SQLDBConnection_Messages.Clear();
	        SQLDBConnection.InfoMessage += SQLDBConnection_InfoMessage;
        }

        public void SQLDBConnection_Remove_InfoHandler()
        {
	        SQLDBConnection.InfoMessage -= SQLDBConnection_InfoMessage;
        }

        /// <summary>
        /// Returns all server info messages (PRINT output, low-severity errors) gathered since the
        /// last Add.
        /// </summary>
        public string SQLDBConnection_InfoHandler_Message()
        {
	        return SQLDBConnection_Messages.ToString();
        }

        private void SQLDBConnection_InfoMessage(object sender, SqlInfoMessageEventArgs e)
		{
			SQLDBConnection_Messages.AppendLine(e.Message);
		}

        /// <summary>
        /// Builds a column definition. A Nullable&lt;T&gt; type forces NotNull to false before it
        /// is unwrapped. For example, (string, NotNull true, FieldLength 50, DefaultValue "x")
        /// gives "NvarChar(50) Not Null Default('x')", and (int?, true) gives "Int".
        /// </summary>
        public string ConvertDotNetTypeToSQLType(Type Type, bool NotNull = false, int FieldLength = 0, string DefaultValue = "")
        {
            string res = "";
            if (Type.IsGenericType)
                if (Type.GetGenericTypeDefinition().Equals(typeof(Nullable<>)))
                    NotNull = false;

            if (Nullable.GetUnderlyingType(Type) != null)
                Type = Nullable.GetUnderlyingType(Type);

            if (Type == typeof(byte))
                res = "Char(1)";
            else if (Type == typeof(int))
                res = "Int";
            else if (Type == typeof(long))
                res = "Bigint";
            else if (Type == typeof(string))
            {
                // A positive FieldLength is used as the length, 0 gives 100 and -1 gives Max. Any
                // other negative value leaves res empty, so the method throws "Type not
                // recognized".
                if (FieldLength > 0)
                    res = "NvarChar(" + FieldLength.ToString() + ")";
                else if (FieldLength == 0)
                    res = "NvarChar(100)";
                else if (FieldLength == -1)
                    res = "NvarChar(Max)";
            }
			else if (Type == typeof(bool))
				res = "Bit";
			else if (Type == typeof(DateOnly))
                res = "Date";
            else if (Type == typeof(DateTime))
            {
                // For DateTime, FieldLength chooses the column type: 1 gives Date, 2 gives Time,
                // and 0 or any other value gives DateTime2.
                switch (FieldLength)
                {
                    case 0:
                        res = "DateTime2";
                        break;
                    case 1:
                        res = "Date";
                        break;
                    case 2:
                        res = "Time";
                        break;
                    default:
                        res = "DateTime2";
                        break;
                }
            }
            else if (Type == typeof(DateTimeOffset))
                res = "DateTimeOffset";
			else if (Type == typeof(decimal))
				res = "DECIMAL(18,0)";
            else if (Type == typeof(Guid))
                res = "UNIQUEIDENTIFIER";
            else if ((Type == typeof(float)) || (Type == typeof(double)))
                res = "FLOAT";

            // Types not listed above, such as short or char, reach this point with res empty and
            // throw.
            if (string.IsNullOrWhiteSpace(res))
                throw new Exception("Type not recognized. Type = " + Type.Name);
            if (NotNull)
                res += " Not Null";
            if (!string.IsNullOrWhiteSpace(DefaultValue))
                res += " Default('" + DefaultValue + "')";
            return res;
        }

        /// <summary>
        /// Returns the bare type name with no length, nullability or default. Unlike the overload
        /// above, byte gives "Char", string gives "NvarChar", and long is not mapped, so it throws.
        /// </summary>
        public string ConvertDotNetTypeToSQLType(Type Type)
        {
            string res = "";

            if (Nullable.GetUnderlyingType(Type) != null)
                Type = Nullable.GetUnderlyingType(Type);

            if (Type == typeof(byte))
                res = "Char";
            else if (Type == typeof(int))
                res = "Int";
            else if (Type == typeof(string))
                res = "NvarChar";
            else if (Type == typeof(bool))
                res = "Bit";
            else if (Type == typeof(DateTime))
                res = "DateTime2";
            else if (Type == typeof(DateOnly))
                res = "Date";
            else if (Type == typeof(DateTimeOffset))
                res = "DateTimeOffset";
			else if (Type == typeof(decimal))
				res = "DECIMAL(18,0)";
	        else if (Type == typeof(Guid))
                res = "UNIQUEIDENTIFIER";
            else if ((Type == typeof(float)) || (Type == typeof(double)))
                res = "FLOAT";
            if (string.IsNullOrWhiteSpace(res))
                throw new Exception("Type not recognized. Type = " + Type.Name);
            return res;            
        }

        /// <summary>
        /// Maps a type to SqlDbType after unwrapping Nullable. DateOnly and long are not in this
        /// list and throw.
        /// </summary>
        public System.Data.SqlDbType ConvertTypeToSQLType(Type Type)
		{
			if (Nullable.GetUnderlyingType(Type) != null)
				Type = Nullable.GetUnderlyingType(Type);

			if (Type == typeof(byte))
				return System.Data.SqlDbType.Char;
			else if (Type == typeof(int))
				return System.Data.SqlDbType.Int;
			else if (Type == typeof(string))
                return System.Data.SqlDbType.NVarChar;
			else if (Type == typeof(bool))
				return System.Data.SqlDbType.Bit;
			else if (Type == typeof(DateTime))
				return System.Data.SqlDbType.DateTime2;
            else if (Type == typeof(DateTimeOffset))
                return System.Data.SqlDbType.DateTimeOffset;
			else if (Type == typeof(decimal))
				return System.Data.SqlDbType.Decimal;
			else if (Type == typeof(Guid))
				return System.Data.SqlDbType.UniqueIdentifier;
			else if ((Type == typeof(float)) || (Type == typeof(double)))
				return System.Data.SqlDbType.Float;
			else
				throw new Exception("Type not recognized. Type = " + Type.Name);
		}

		/// <summary>
		/// Parses day-month-year text split on '-' with surrounding spaces trimmed. For example, "
		/// 5 - 3 - 2024" gives 5 March 2024. Fewer than three parts throws
		/// IndexOutOfRangeException, and non-numeric parts throw FormatException.
		/// </summary>
		public DateTime ConvertStringToDate(string StringToBeConverted)
        {
            string[] DelimitedString;


            DelimitedString = StringToBeConverted.Split('-');
            DelimitedString[0] = DelimitedString[0].Trim(' ');
            DelimitedString[1] = DelimitedString[1].Trim(' ');
            DelimitedString[2] = DelimitedString[2].Trim(' ');


            if (DelimitedString[0].Length == 1)
                DelimitedString[0] = "0" + DelimitedString[0];
            if (DelimitedString[1].Length == 1)
                DelimitedString[1] = "0" + DelimitedString[1];

            return new DateTime(Convert.ToInt32(DelimitedString[2]), Convert.ToInt32(DelimitedString[1]), Convert.ToInt32(DelimitedString[0]));
		}

        /// <summary>
        /// Returns DateTimeOffset.MinValue when the task has no row or its LastRun is NULL, so
        /// callers can compare as if the task had never run. The cast requires the column to hold
        /// datetimeoffset values.
        /// </summary>
        public async Task<DateTimeOffset> GetTasksLastRun(string TaskName)
        {
			using var LocalSQLDBConnection = await Connect2SQLServerNoErrorHandlingAsync();
			string SQLStr = "Select LastRun From TasksLastRun Where (TaskName = @TaskName)";
            SqlCommand SQLCmd = new SqlCommand(SQLStr, LocalSQLDBConnection) {CommandTimeout = CommandTimeOut};
            SQLCmd.Parameters.AddWithValue("TaskName", TaskName);
            using SqlDataReader myReader = await SQLCmd.ExecuteReaderAsync();
            if (!myReader.HasRows)
                return DateTimeOffset.MinValue;
            myReader.Read();
            if (myReader["LastRun"] == DBNull.Value)
                return DateTimeOffset.MinValue;

            return (DateTimeOffset)myReader["LastRun"];
        }

        /// <summary>
        /// Upsert: it updates the row, and only if no row matched does it insert one. The time
        /// comes from the local clock through DateTimeOffset.Now, and the command uses the default
        /// timeout rather than CommandTimeOut.
        /// </summary>
        public async Task UpdateTasksLastRun(string TaskName)
        {
			using var LocalSQLDBConnection = await Connect2SQLServerNoErrorHandlingAsync();
			string SQLStr = $@"
Update TasksLastRun Set LastRun = @GetDate Where (TaskName = @TaskName)
If @@RowCount = 0
    Insert Into TasksLastRun (TaskName, LastRun)
    Values (@TaskName, @GetDate)
";
            SqlCommand SQLCmd = new SqlCommand(SQLStr, LocalSQLDBConnection);
            SQLCmd.Parameters.AddWithValue("GetDate", DateTimeOffset.Now);
            SQLCmd.Parameters.AddWithValue("TaskName", TaskName);
            await SQLCmd.ExecuteNonQueryAsync();
        }


        /// <summary>
        /// Reads the first row of SMSServerSettings on the shared connection into LocalNumberLength
        /// and CountryCode. When there are no rows, both fields keep their previous values.
        /// Appending "" turns a DBNull CountryCode into an empty string, while a NULL
        /// LocalNumberLength makes the int cast throw.
        /// </summary>
        public async Task GetSMSServerCountryCodeSettingsNoErrorHandling()
        {
            string SQLStr = "Select * From SMSServerSettings";
            SqlCommand SQLCmd = new SqlCommand(SQLStr, SQLDBConnection);
            using SqlDataReader myReader = await SQLCmd.ExecuteReaderAsync();
            if (!myReader.HasRows)
            {
                myReader.Close();
                return;
            }
            myReader.Read();
            LocalNumberLength = (int)myReader["LocalNumberLength"];
            CountryCode = myReader["CountryCode"] + "";
            myReader.Close();

            return;
        }

		/// <summary>
		/// Asks WMI (Win32_Process) for the process command line. The result is null when the
		/// process has gone or reports no command line.
		/// </summary>
		private string GetCommandLine(Process process)
		{
			string CommandLineToReturn;
			using (var searcher = new ManagementObjectSearcher("SELECT CommandLine FROM Win32_Process WHERE ProcessId = " + process.Id.ToString()))
			using (var objects = searcher.Get())
				CommandLineToReturn = objects.Cast<ManagementBaseObject>().SingleOrDefault()?["CommandLine"]?.ToString().Trim();
			return CommandLineToReturn;
		}

        /// <summary>
        /// Without ProgramToCheckFor it looks for ScriptName and needs two matches, the current
        /// process and one other instance. With a name given, one match is enough. For example,
        /// with MaxCount 2 and three matching processes, it returns true at the second match.
        /// </summary>
        public bool CheckIfProgramRunningWithParams(string Parameters, string ProgramToCheckFor = "")
        {
	        int Count = 0;
	        int MaxCount = 2;
            Process[] AllRunningProcesses = Process.GetProcesses();

			if (!string.IsNullOrWhiteSpace(ProgramToCheckFor))
			{
				MaxCount = 1;
				ProgramToCheckFor = ProgramToCheckFor.ToLower();
			}
			else
				ProgramToCheckFor = ScriptName.ToLower();

			foreach (Process MyProcess in AllRunningProcesses)
	        {
                if (MyProcess.ProcessName.Equals(ProgramToCheckFor, StringComparison.OrdinalIgnoreCase))
				{
					// Blank Parameters counts every process with the name. Otherwise the whole WMI
					// command line must equal Parameters, ignoring case.
					if (string.IsNullOrWhiteSpace(Parameters))
					{
						Count++;
						if (Count == MaxCount)
							return true;
					}
					else
						try
						{
							if (string.Equals(GetCommandLine(MyProcess), Parameters, StringComparison.OrdinalIgnoreCase))
							{
								Count++;
								if (Count == MaxCount)
									return true;
							}
						}
						catch (InvalidOperationException)
						{
							//The process has finished. Do nothing and continue.
						}
				}
	        }

	        return false;
        }

        /// <summary>
        /// Kills every process with the name whose start time is at least Minutes minutes old. With
        /// no name given this includes the current process once it is old enough. Exceptions from
        /// StartTime or Kill, for example from exiting or inaccessible processes, are not caught
        /// here.
        /// </summary>
        public void KillProgramIfItRunsLongerThan(int Minutes, string ProgramToCheckFor = "")
		{
            Process[] AllRunningProcesses = Process.GetProcesses();

			if (!string.IsNullOrWhiteSpace(ProgramToCheckFor))
				ProgramToCheckFor = ProgramToCheckFor.ToLower();
			else
				ProgramToCheckFor = ScriptName.ToLower();

			foreach (Process MyProcess in AllRunningProcesses)
            {
                if (MyProcess.ProcessName.Equals(ProgramToCheckFor, StringComparison.OrdinalIgnoreCase))
				{
					DateTime StartTime = MyProcess.StartTime;
					if (DateHelper.DateDiff(DateHelper.DateInterval.Minute, StartTime, DateTime.Now) >= Minutes)
						MyProcess.Kill();
				}
			}
        }

        /// <summary>
        /// Counts processes with the given name, or with ScriptName, case-insensitively. With the
        /// default name the current process is included in the count.
        /// </summary>
        public int CheckIfProgramIsRunningNumberOfTime(string ProgramToCheckFor = "")
        {
            Process[] AllRunningProcesses = Process.GetProcesses();
            int Count = 0;

			if (!string.IsNullOrWhiteSpace(ProgramToCheckFor))
				ProgramToCheckFor = ProgramToCheckFor.ToLower();
			else
				ProgramToCheckFor = ScriptName.ToLower();

			foreach (Process MyProcess in AllRunningProcesses)
	        {
                if (MyProcess.ProcessName.Equals(ProgramToCheckFor, StringComparison.OrdinalIgnoreCase))
					Count++;
	        }

            return Count;
        }

        /// <summary>
        /// Opens the help page through the shell's default handler. A non-blank SubSection is
        /// appended as a '#' fragment.
        /// </summary>
        public void LaunchHelp(string HelpPage, string SubSection = null)
        {
            ProcessStartInfo PSI = new ProcessStartInfo("http://wiki.helpvendor.example/index.php/" + HelpPage + (string.IsNullOrWhiteSpace(SubSection) ? "" : "#" + SubSection)) {UseShellExecute = true};
            Process.Start(PSI);
        }

        /// <summary>
        /// Replaces every match of the two pattern fields with '_'. MakeEchangeCommandString and
        /// MakeExchangeRetryString use the result as the suffix of a $Success_ PowerShell variable.
        /// </summary>
        public string CleanPowershellVarName(string VariableName)
        {
            VariableName = Regex.Replace(VariableName, NotAllowedMailNickNameChars, "_");
            VariableName = Regex.Replace(VariableName, NotAllowedPowershellVarChars, "_");
            return VariableName;
        }

        /// <summary>
        /// Returns one code for each non-empty HTML column: "1" for HTMLCode and "0" for
        /// HTMLCodeDK, so a row with both gives ["1","0"]. With no row, or with both columns empty,
        /// the result is ["1"]. The trailing comma is cut off before the split.
        /// </summary>
        public async Task<string[]> GetITRuleLanguages(int ID)
        {
            using var LocalSQLDBConnection = await Connect2SQLServerNoErrorHandlingAsync();
            string ITRuleLanguages = "";
            string SQLStr = "Select * From ActivitiesWebMergeLists Where (ID = " + ID.ToString() + ")";
            SqlCommand SQLCmd = new SqlCommand(SQLStr, LocalSQLDBConnection) {CommandTimeout = CommandTimeOut};
            SqlDataReader myReader = await SQLCmd.ExecuteReaderAsync();
            if (!myReader.HasRows)
            {
                myReader.Close();
                return new string[] { "1" };
            }
            myReader.Read();
            if (myReader["HTMLCode"].ToString() != "")
                ITRuleLanguages += "1,";
            if (myReader["HTMLCodeDK"].ToString() != "")
                ITRuleLanguages += "0,";
            myReader.Close();
            if (!string.IsNullOrWhiteSpace(ITRuleLanguages))
            {
                ITRuleLanguages = ITRuleLanguages.Substring(0, ITRuleLanguages.Length - 1);
                return ITRuleLanguages.Split(',');
            }
            return new string[] { "1" };
        }

		/// <summary>
		/// Finds the stored account for Domain, ignoring case, and returns "" if there is none. It
		/// binds LDAP to the domain root with that account and asks AD_WEB for the primary address.
		/// A UMSException is logged as information and gives ""; other exceptions reach the caller.
		/// </summary>
		public string GetEMailFromAD(string UserName, string Domain, Utilities.AD AD_WEB)
        {
			string PrimaryMail = "";
			DomainAccount DomainAccount = DomainAccounts.FirstOrDefault(x => x.Domain.Equals(Domain, StringComparison.OrdinalIgnoreCase));
			if (DomainAccount == null)
				return PrimaryMail;
			try
            {
                using DirectoryEntry ADRootEntry = new DirectoryEntry("LDAP://" + DomainAccount.Domain, DomainAccount.Domain + "\\" + DomainAccount.Username, DomainAccount.Password);
                PrimaryMail = AD_WEB.GetPrimaryMailAdressNew(UserName, ADRootEntry);
            }
            catch (UMSException)
            {
                objEventLog.WriteEntry("User " + UserName + " does not exist in domain: " + Domain, EventLogEntryType.Information);
            }
            return PrimaryMail;
        }
        
        public string ReturnMailSenderBasedOnMailProvider(MailAccount MailAccount, string MailServerUserName, string Domain, string FromUser = null, Utilities.AD AD = null)
        {
			if (MailAccount.MailProvider == MailProvider.Office365)
			{
				if (MailAccount.UseGraph)
					return MailAccount.MailAccountFrom;
				return MailServerUserName;
			}
			if (string.IsNullOrWhiteSpace(FromUser))
				return "";
            if (AD == null)
            {
				if (!FromUser.Contains("@"))
                { 
					if (!Domain.StartsWith("@"))
						FromUser += "@" + Domain;
					else
						FromUser += Domain;
				}
                return FromUser;
			}
            
            // With AD, only the part before '@' is looked up. An address found in AD replaces
            // FromUser; otherwise the domain is appended as above.
            FromUser = FromUser.Contains("@") ? FromUser[..FromUser.IndexOf('@')] : FromUser;

			string ADMail = GetEMailFromAD(FromUser, Domain, AD);
			if (!string.IsNullOrWhiteSpace(ADMail))
				FromUser = ADMail;
			if (!FromUser.Contains("@"))
			{
				if (!Domain.StartsWith("@"))
					FromUser += "@" + Domain;
				else
					FromUser += Domain;
			}

			return FromUser;
        }

		/// <summary>
		/// Calls the stored procedure with the program number and SettingsID inlined as integers.
		/// The other options are interpolated into string parameters, so null becomes an empty
		/// string. Fill runs on the thread pool because SqlDataAdapter has no async fill. An empty
		/// first table gives an empty list.
		/// </summary>
		public async Task<List<UMS.Metadata.Metadata>> GetMetadataAsync(MetadataOptions Options, SqlConnection SQLDBConnection)
		{
			SqlCommand SQLCmd = new SqlCommand
			{
				CommandText = $"Exec SP_Get_MetaDataNew {Convert.ToInt32(Options.MetadataProgram)}, @Username, @JoinValues, @Separator, @SQLSentence, {Options.SettingsID}, @UseActivityID",
				Connection = SQLDBConnection,
				CommandType = CommandType.Text,
				CommandTimeout = CommandTimeOut
			};
			SQLCmd.Parameters.AddWithValue("@Username", $"{Options.Username}");
			SQLCmd.Parameters.AddWithValue("@JoinValues", $"{Options.JoinValues}");
			SQLCmd.Parameters.AddWithValue("@Separator", $"{Options.Separator}");
			SQLCmd.Parameters.AddWithValue("@SQLSentence", $"{Options.SQLSentence}");
			SQLCmd.Parameters.AddWithValue("@UseActivityID", $"{Options.UseActivityID}");
            DataSet TempDataset = new DataSet();
            SqlDataAdapter TempDa = new SqlDataAdapter(SQLCmd);
            await Task.Run(() => TempDa.Fill(TempDataset));
            if (TempDataset.Tables[0].Rows.Count != 0)
            {
                List<UMS.Metadata.Metadata> Metadatas = [];
                foreach (DataRow Item in TempDataset.Tables[0].Rows)
                {
                    // A NULL Template becomes null and a NULL TemplateNumber becomes 0. The bool
                    // columns are cast directly, so a NULL in any of them throws.
                    UMS.Metadata.Metadata Metadata = new UMS.Metadata.Metadata()
                    {
                        DBField = Item["DBField"].ToString(),
                        FoundInTable = (bool)Item["FoundInTable"],
                        KeyName = Item["KeyName"].ToString(),
                        ObjectName = Item["ObjectName"].ToString(),
                        Required = (bool)Item["Required"],
                        Upload = (bool)Item["Upload"],
                        StaticTextPost = Item["StaticTextPost"].ToString(),
                        StaticTextPre = Item["StaticTextPre"].ToString(),
                        Value = Item["Value"].ToString(),
                        Template = Item["Template"] == DBNull.Value ? null : Item["Template"].ToString(),
                        TemplateNumber = Item["TemplateNumber"] == DBNull.Value ? 0 : (int)Item["TemplateNumber"]
                    };
					Metadatas.Add(Metadata);
				}
				return Metadatas;
			}
            return [];
        }

		/// <summary>
		/// Returns the Column value for UserName. Several shortcuts need no query: "&lt;Not
		/// Used&gt;" with UseStudents_Before_Criteria becomes StudieNr. "&lt;Not Used&gt;", a blank
		/// column, or StudieNr on the Students table return UserName itself.
		/// IDFromAdministrativeSystem returns the given ID when one is supplied.
		/// </summary>
		public async Task<string> GetValueFromStudentsTable(string UserName, string Column, UserTypes? UserType = null, bool Ascending = true, bool UseStudents_Before_Criteria = false, string IDFromAdministrativeSystem = "", string Template = "", bool ThrowException = true)
        {
            if (string.IsNullOrWhiteSpace(UserName))
                throw new Exception("Username can not be empty or blank");

			if (Column == "<Not Used>" && UseStudents_Before_Criteria)
				Column = "StudieNr";
			
			if (Column == "<Not Used>" || string.IsNullOrWhiteSpace(Column) || (Column.Equals("StudieNr", StringComparison.OrdinalIgnoreCase) && !UseStudents_Before_Criteria))
                return UserName;
			
			if (Column == "IDFromAdministrativeSystem" && !string.IsNullOrWhiteSpace(IDFromAdministrativeSystem))
                return IDFromAdministrativeSystem;

			// The cache key is column, table choice, user type, order and template. A first check
			// runs without the semaphore, and a second check under it makes sure only one caller
			// loads a given key.
			var item = valuesFromTable.FirstOrDefault(x => x.Column == Column && x.UseStudents_Before_Criteria == UseStudents_Before_Criteria && x.UserType == UserType && x.Ascending == Ascending && x.Template == Template);
            if (item == null)
			{
				await GetValueFromStudentsTableAsyncLock.WaitAsync();
				try
				{
					item = valuesFromTable.FirstOrDefault(x => x.Column == Column && x.UseStudents_Before_Criteria == UseStudents_Before_Criteria && x.UserType == UserType && x.Ascending == Ascending && x.Template == Template);
					if (item == null)
					{
						// Selects the requested column plus the key column (CPR for
						// Students_Before_Criteria, StudieNr otherwise). Distinct, ignoring case,
						// keeps one column when they are the same. Doubling ']' keeps names inside
						// the brackets.
						List<string> ColumnList = [Column ?? "", UseStudents_Before_Criteria ? "CPR" : "StudieNr"];
						string ColumnListCommaSeparated = string.Join(", ", ColumnList.Distinct(StringComparer.OrdinalIgnoreCase).Select(x => "[" + x.Replace("]", "]]") + "]"));
						// Only rows with a non-empty value in Column are kept, with optional user
						// type and template filters. The order follows Ascending, so when a user
						// has several distinct values, the first one in that order wins at the
						// lookup below.
						string SQLStr =
							$@"
SELECT Distinct {ColumnListCommaSeparated}
From {(UseStudents_Before_Criteria ? "Students_Before_Criteria" : "Students")}
Where
(IsNull([{Column.Replace("]", "]]")}], '') <> '')
{(UserType == null ? "" : $"And (UserTypes_ID = {(int)UserType})")}
{(string.IsNullOrWhiteSpace(Template) ? "" : "And (Template = '" + Template.Replace("'", "''") + "')")}
Order by [{Column.Replace("]", "]]")}]{(Ascending ? "" : " Desc")}
";
						// Runs on the shared SQLDBConnection, not on a fresh connection.
						SqlCommand SQLCmd = new SqlCommand(SQLStr, SQLDBConnection) { CommandTimeout = CommandTimeOut };
						var TempDataset = new DataSet();
						SqlDataAdapter da = new SqlDataAdapter(SQLCmd);
						await Task.Run(() => da.Fill(TempDataset));

						item = new ValuesFromTable
						{
							Column = Column,
							Ascending = Ascending,
							UserType = UserType,
							UseStudents_Before_Criteria = UseStudents_Before_Criteria,
							Template = Template,
							Values = TempDataset.Tables[0].AsEnumerable()
						};
						valuesFromTable.Add(item);
					}
				}
				finally
				{
					GetValueFromStudentsTableAsyncLock.Release();
				}
			}
			// Matches UserName against the key column, ignoring case. When no row matches, it
			// throws UMSException NoUserInStudents, or returns "" when ThrowException is false.
			var Row = item.Values.FirstOrDefault(x => x[item.UseStudents_Before_Criteria ? "CPR" : "StudieNr"].ToString().Equals(UserName, StringComparison.OrdinalIgnoreCase));
			if (Row == null)
            {
                if (ThrowException)
                    throw new UMSException("No data found in " + (!item.UseStudents_Before_Criteria ? "Students" : "Students_Before_Criteria") + " table", UMSExceptionCode.NoUserInStudents);
                return "";
			}
			return Row[item.Column].ToString();
        }
	}
}
