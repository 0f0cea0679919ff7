/*
 * Builds Oracle connection strings, produces initial passwords from per-template settings, stores
 * and reads passwords in SQL tables, tracks external process IDs in the PIDs table, and runs
 * helper executables. The single-user GeneratePassword loads the template's PasswordSettings row
 * and passes it to CreatePassword. CreatePassword takes a fixed text, a random password from
 * GeneratePassword(PasswordOptions), or a Students column value, wrapped in the pre and post text,
 * and saves newly generated passwords through SaveInitialPassword. The batch GeneratePassword and
 * SaveInitialPassword open their own connection when given null and close only that one. The
 * PIDs_* methods keep the PIDs table and a caller-held ProcessInstance list in step while killing
 * matched processes.
 */
using Microsoft.Data.SqlClient;
using System.Data;
using System.Security.Cryptography;
using System.Text.Json;
using UMS;
using UMS.Common;
using UMS.Data.Controllers;
using UMS.Data.Models;
using UMS.Utilities;

namespace UserManagement;

public partial class UserManagement
{
    // ***************************************************** public functions ***************************************************** //
    /// <summary>
    /// Create proper Oracle connection string based on parameters from xml file.
    /// </summary>  
    public string MakeOracleConnectionString(string UserName, string Password, string Server, int PortNumber, string SID, ConnectionType ConnectionStringType)
    {
        var ConnectionString = "";

        // Each supported ConnectionType fills its template; any other value leaves the string
        // empty, and the check below throws. The Standard and both routed forms pass SID as
        // SERVICE_NAME, while EZConnect uses the host:port/service form, e.g. "db01:1521/ORCL".
        switch (ConnectionStringType)
        {
            case ConnectionType.Oracle_Standard:
                ConnectionString = $@"
Data Source=(DESCRIPTION=(ADDRESS_LIST=
(ADDRESS = (PROTOCOL = TCP)(HOST = {Server})(PORT = {PortNumber})))
(CONNECT_DATA=(SERVICE_NAME={SID})));
User Id={UserName};Password={Password};Validate Connection=true;
";
                break;
            case ConnectionType.Oracle_EZConnect:
                ConnectionString = $"User Id={UserName};Password={Password};Data Source={Server}:{PortNumber}/{SID}";
                break;
                // With SOURCE_ROUTE = YES, Oracle Net uses the listed addresses in order, so the
                // connection passes through the fixed first address before reaching the given
                // server and port.
                case ConnectionType.Oracle_SIS:
                ConnectionString = $@"
Data Source=(DESCRIPTION = 
(SOURCE_ROUTE = YES)
(ADDRESS = (PROTOCOL = TCP)(HOST = 203.0.113.211)(PORT = 1610))
(ADDRESS = (PROTOCOL = TCP)(HOST = {Server})(PORT = {PortNumber}))
(CONNECT_DATA=(SERVICE_NAME={SID})));
User Id={UserName};Password={Password};Validate Connection=true;
";
                break;
                // Same routing as Oracle_SIS, plus SERVER=dedicated, which asks for a dedicated
                // server process.
                case ConnectionType.Oracle_STADS:
                ConnectionString = $@"
Data Source=(DESCRIPTION = 
(SOURCE_ROUTE = YES)
(ADDRESS = (PROTOCOL = TCP)(HOST = 203.0.113.151)(PORT = 1610))
(ADDRESS = (PROTOCOL = TCP)(HOST = {Server})(PORT = {PortNumber}))
(CONNECT_DATA = (SERVER=dedicated)(SERVICE_NAME = {SID}))
);
User Id={UserName};Password={Password};Validate Connection=true;
";
                break;
        }
        if(string.IsNullOrWhiteSpace(ConnectionString))
        {
            throw new Exception("Connection type not found");
        }
        // Removing Environment.NewLine joins the multi-line templates into one line; spaces inside
        // them stay.
        return ConnectionString.Replace(Environment.NewLine, "");
    }

    /// <summary>
    /// Generate new password for user via Template.
    /// Reads template and tries to find a prior created password that has not been changed due to auto-password-change.
    /// If none is found, creates a new one based on template preferences and template data.
    /// </summary> 
    public async Task<List<KeyValuePair<string, string>>> GeneratePassword(List<string> UserNames, bool ResetPassword = false, SqlConnection LocalSQLDBConnection = null)
    {
        // The context carries the reset flag, the shared result list and later the connection and
        // data sets, so the per-row work of one call shares them.
        var Context = new PasswordBatchContext
        {
            Owner = this,
            ResetPassword = ResetPassword,
            Passwords = new List<KeyValuePair<string, string>>()
        };
        // An empty list returns an empty result without opening a connection.
        if (UserNames.Count == 0)
        {
            return Context.Passwords;
        }
        // A connection opened here belongs to this call and is closed in the finally. A passed-in
        // connection is left open for its owner.
        Context.LocalSQLDBConnection2 = LocalSQLDBConnection ?? await this.Connect2SQLServerNoErrorHandlingAsync();
        try
        {
        // User names are inlined into an IN list with single quotes doubled, so O'Neil becomes
        // 'O''Neil'. Only each user's primary-template rows are selected, and Distinct drops
        // duplicate rows.
        var SQLStr = $@"
Select Distinct PrimaryTemplate, StudieNr As Username, InitialPassword
From Students
Where
(TemplateNumber = PrimaryTemplateNumber)
And (StudieNr In ({string.Join(", ", UserNames.Select(x => $"'{x.Replace("'","''")}'"))}))
Order By StudieNr, PrimaryTemplate
";
        var SQLCmd = new SqlCommand(SQLStr, Context.LocalSQLDBConnection2)
        {
            CommandTimeout = this.CommandTimeOut
        };
        Context.TempDatasetUsers = new DataSet();
        Context.da = new SqlDataAdapter(SQLCmd);
        await Task.Run(() => Context.da.Fill(Context.TempDatasetUsers));
        // When no user matches, a single-name call throws NoUserInStudents so the caller learns
        // why, while a batch returns the empty list.
        if (Context.TempDatasetUsers.Tables[0].Rows.Count == 0)
        {
            if (LocalSQLDBConnection == null)
            {
                Context.LocalSQLDBConnection2.Close();
            }
            if(UserNames.Count == 1)
            {
                throw new UMSException("No record exists in students table where PrimaryTemplate = Template for this user.", UMSExceptionCode.NoUserInStudents);
            }
            return Context.Passwords;
        }
        // ToTable(true, ...) yields each PrimaryTemplate once, so the settings query below loads
        // each template once however many users share it.
        var distinctTemplates = Context.TempDatasetUsers.Tables[0].DefaultView.ToTable(true, new string[] { "PrimaryTemplate" });

        // The Left Join keeps templates that have no PasswordSettings row. IsNull then supplies
        // empty texts, zero counts and 'False', so such a template has empty pre text, combo and
        // post text.
        SQLStr = $@"
Select Template
, IsNull(PasswordSettings.PasswordPreTextBox, '') As PasswordPreTextBox
, IsNull(PasswordSettings.PasswordComboBox, '') As PasswordComboBox
, IsNull(PasswordSettings.PasswordPostTextBox, '') As PasswordPostTextBox

, IsNull(PasswordSettings.MinimumLength, 0) As MinimumLength
, IsNull(PasswordSettings.MaximumLength, 0) As MaximumLength
, IsNull(PasswordSettings.NewPasswordEverytime, 'False') As NewPasswordEverytime

, IsNull(PasswordSettings.RequireUppercaseCount, 0) As RequireUppercaseCount
, IsNull(PasswordSettings.UppercaseChars, '') As UppercaseChars
, IsNull(PasswordSettings.RequireLowercaseCount, 0) As RequireLowercaseCount
, IsNull(PasswordSettings.LowercaseChars, '') As LowercaseChars
, IsNull(PasswordSettings.RequireDigitCount, 0) As RequireDigitCount
, IsNull(PasswordSettings.DigitChars, '') As DigitChars
, IsNull(PasswordSettings.RequireNonAlphanumericCount, 0) As RequireNonAlphanumericCount
, IsNull(PasswordSettings.NonAlphanumericChars, '') As NonAlphanumericChars

, ConfigurationTable.PasswordSettings_ID
From ConfigurationTable
Left Join PasswordSettings On PasswordSettings.ID = ConfigurationTable.PasswordSettings_ID
Where
(Template In ({string.Join(", ", distinctTemplates.AsEnumerable().Select(x => $"'{x["PrimaryTemplate"].ToString().Replace("'","''")}'"))}))
";
        SQLCmd = new SqlCommand(SQLStr, Context.LocalSQLDBConnection2)
        {
            CommandTimeout = this.CommandTimeOut
        };
        Context.da = new SqlDataAdapter(SQLCmd);
        Context.TempDatasetTemplates = new DataSet();
        await Task.Run(() => Context.da.Fill(Context.TempDatasetTemplates));

        var TaskList = new List<Task>();

        // Rows run in the chunks from ChunkifyDataTable with size 100. All rows of a chunk start
        // at once, and the next chunk starts only after every task of the current one has
        // finished, which bounds how much work runs together on the shared connection.
        var chunks = ChunkifyDataTable(Context.TempDatasetUsers.Tables[0], 100);
        foreach (var chunk in chunks)
        {
            TaskList.Clear();
            foreach (var Row in chunk)
            {
                TaskList.Add(Context.CreatePasswordForRow(Row));
            }
            await Task.WhenAll(TaskList);
        }

        return Context.Passwords;
        }
        finally
        {
        if (LocalSQLDBConnection == null)
        {
            Context.LocalSQLDBConnection2.Close();
        }
        }
    }

    /// <summary>
    /// Generate new password for user via Template.
    /// Reads template and tries to find a prior created password that has not been changed due to auto-password-change.
    /// If none is found, creates a new one based on template preferences and template data.
    /// </summary> 
    public async Task<string> GeneratePassword(string UserName, string InitialPassword, string Template, bool ResetPassword, SqlConnection LocalSQLDBConnection = null)
    {
        // Same ownership rule as the batch overload: a connection opened here is closed in the
        // finally.
        var LocalSQLDBConnection2 = LocalSQLDBConnection ?? await this.Connect2SQLServerNoErrorHandlingAsync();
        try
        {
        var SQLStr = $@"
Select IsNull(PasswordSettings.PasswordPreTextBox, '') As PasswordPreTextBox
, IsNull(PasswordSettings.PasswordComboBox, '') As PasswordComboBox
, IsNull(PasswordSettings.PasswordPostTextBox, '') As PasswordPostTextBox

, IsNull(PasswordSettings.MinimumLength, 0) As MinimumLength
, IsNull(PasswordSettings.MaximumLength, 0) As MaximumLength
, IsNull(PasswordSettings.NewPasswordEverytime, 'False') As NewPasswordEverytime

, IsNull(PasswordSettings.RequireUppercaseCount, 0) As RequireUppercaseCount
, IsNull(PasswordSettings.UppercaseChars, '') As UppercaseChars
, IsNull(PasswordSettings.RequireLowercaseCount, 0) As RequireLowercaseCount
, IsNull(PasswordSettings.LowercaseChars, '') As LowercaseChars
, IsNull(PasswordSettings.RequireDigitCount, 0) As RequireDigitCount
, IsNull(PasswordSettings.DigitChars, '') As DigitChars
, IsNull(PasswordSettings.RequireNonAlphanumericCount, 0) As RequireNonAlphanumericCount
, IsNull(PasswordSettings.NonAlphanumericChars, '') As NonAlphanumericChars

, ConfigurationTable.PasswordSettings_ID
From ConfigurationTable
Left Join PasswordSettings On PasswordSettings.ID = ConfigurationTable.PasswordSettings_ID
Where 
(Template = @Template)
";
        var SQLCmd = new SqlCommand(SQLStr, LocalSQLDBConnection2)
        {
            CommandTimeout = this.CommandTimeOut
        };
        // A null template is sent as NULL, which matches no row and so ends in the "Template not
        // found" exception.
        SQLCmd.Parameters.Add("@Template", SqlDbType.NVarChar).Value = (object)Template ?? DBNull.Value;
        var TempDataset = new DataSet();
        var da = new SqlDataAdapter(SQLCmd);
        // Unlike the batch overload, Fill runs synchronously on the calling thread.
        da.Fill(TempDataset);

        if (TempDataset.Tables[0].Rows.Count == 0)
        {
            if (LocalSQLDBConnection == null)
            {
                LocalSQLDBConnection2.Close();
            }
            throw new Exception("Template not found. Template = " + Template);
        }

        // Builds a one-row table with the Username and InitialPassword columns that CreatePassword
        // reads, so a single user goes through the same code path as a table row.
        System.Data.DataTable Table = new ();
        Table.Columns.Add("Username", typeof(string));
        
        DataColumn TableCol = new ()
        {
            AllowDBNull = true,
            DataType = typeof(string),
            ColumnName = "InitialPassword"
        };
        Table.Columns.Add(TableCol);

        DataRow TableRow = Table.NewRow();
        TableRow["Username"] = UserName;
        // Blank or whitespace initial passwords are stored as DBNull. CreatePassword treats DBNull
        // as no saved password and generates a new one when the template uses the generator.
        if (string.IsNullOrWhiteSpace(InitialPassword) || InitialPassword == null)
        {
            TableRow["InitialPassword"] = DBNull.Value;
        }
        else
        {
            TableRow["InitialPassword"] = InitialPassword;
        }
        Table.Rows.Add(TableRow);
        // If the template appears more than once in ConfigurationTable, only the first settings
        // row is used.
        var Password = await CreatePassword(TempDataset.Tables[0].Rows[0], Table, ResetPassword, LocalSQLDBConnection2);

        return Password;
        }
        finally
        {
        if (LocalSQLDBConnection == null)
        {
            LocalSQLDBConnection2.Close();
        }
        }
    }

    /// <summary>
    /// Based on Settings and ResetPassword, create a new password or use the existing initial password.
    /// </summary> 
    private async Task<string> CreatePassword(DataRow Settings, System.Data.DataTable Table, bool ResetPassword, SqlConnection LocalSQLDBConnection = null)
    {
        string Password;

        // The PasswordComboBox text, compared in lowercase, picks the source. Empty means the
        // password is just PasswordPreTextBox plus PasswordPostTextBox, "password generator" means
        // a random middle part, and any other value names a column whose value sits between the
        // two texts. Example: pre "Ab", column value "1234" and post "!" give "Ab1234!".
        switch (Settings["PasswordComboBox"].ToString().ToLower())
        {
            case "":
                Password = Settings["PasswordPreTextBox"].ToString() + Settings["PasswordPostTextBox"].ToString();
                break;
            case "password generator":
                // A new password is made when no initial password is saved, or when a reset is
                // requested and the template sets NewPasswordEverytime. Otherwise the saved
                // initial password is returned as stored, with no pre and post text added again.
                if (Table.Rows[0]["InitialPassword"] == DBNull.Value || (ResetPassword && (bool)Settings["NewPasswordEverytime"]))
                {
                    var opts = new PasswordOptions()
                    {
                        MinimumLength = (int)Settings["MinimumLength"],
                        MaximumLength = (int)Settings["MaximumLength"],
                        RequireUppercaseCount = (int)Settings["RequireUppercaseCount"],
                        RequireLowercaseCount = (int)Settings["RequireLowercaseCount"],
                        RequireDigitCount = (int)Settings["RequireDigitCount"],
                        RequireNonAlphanumericCount = (int)Settings["RequireNonAlphanumericCount"]
                    };
                    // The IsNull in the settings queries turns missing character sets into empty
                    // strings rather than DBNull, so these checks pass and an empty set replaces
                    // what PasswordOptions held. Drawing a required character from an empty set
                    // then makes RandomNumberGenerator.GetInt32 throw.
                    if (Settings["LowercaseChars"] != DBNull.Value)
                    {
                        opts.Lowercase = Settings["LowercaseChars"].ToString();
                    }
                    if (Settings["UppercaseChars"] != DBNull.Value)
                    {
                        opts.Uppercase = Settings["UppercaseChars"].ToString();
                    }
                    if (Settings["DigitChars"] != DBNull.Value)
                    {
                        opts.Digit = Settings["DigitChars"].ToString();
                    }
                    if (Settings["NonAlphanumericChars"] != DBNull.Value)
                    {
                        opts.NonAlphanumeric = Settings["NonAlphanumericChars"].ToString();
                    }

                    Password = GeneratePassword(opts);
                    // Pre and post text wrap the random part, and the full result is saved as the
                    // user's initial password so later calls without a reset return it.
                    Password = Settings["PasswordPreTextBox"].ToString() + Password + Settings["PasswordPostTextBox"].ToString();
                    await SaveInitialPassword(Table.Rows[0]["Username"].ToString(), Password, LocalSQLDBConnection);
                }
                else
                {
                    Password = Table.Rows[0]["InitialPassword"].ToString();
                }
                break;
            default:
                string Column = Settings["PasswordComboBox"].ToString();
                // Column names Username and InitialPassword are served from the row itself. Any
                // other name is fetched from the user's primary-template row in Students, with "]"
                // doubled so the name stays a single bracketed identifier.
                if (!Table.Columns.Contains(Column))
                {
                    // The users' rows hold only Username and InitialPassword: the rule's column (e.g. CPR) is read from Students.
                    var ColumnCmd = new SqlCommand($"Select Top 1 [{Column.Replace("]", "]]")}] From Students Where (StudieNr = @UserName) And (TemplateNumber = PrimaryTemplateNumber)", LocalSQLDBConnection) { CommandTimeout = this.CommandTimeOut };
                    ColumnCmd.Parameters.Add("@UserName", SqlDbType.NVarChar).Value = Table.Rows[0]["Username"].ToString();
                    Table.Columns.Add(Column, typeof(object));
                    // ExecuteScalar gives null when no row matches, and that is stored as DBNull.
                    // DBNull prints as an empty string, so the password becomes pre text plus post
                    // text.
                    Table.Rows[0][Column] = await ColumnCmd.ExecuteScalarAsync() ?? DBNull.Value;
                }
                Password = Settings["PasswordPreTextBox"].ToString() + Table.Rows[0][Settings["PasswordComboBox"].ToString()]?.ToString() + Settings["PasswordPostTextBox"].ToString();
                break;
        }
        return Password;
    }

    /// <summary>
    /// Reads from SQL database via provided connection or default connection from program. Reads the UserName row and decrypts the password.
    /// </summary> 
    public async Task<string> GetDeCryptedPassword(string UserName, bool ThrowException, SqlConnection LocalSQLDBConnection = null)
    {
        // Uses the given connection or the shared SQLDBConnection and closes neither. Only the
        // first Passwords row for the user is read.
        var SQLStr = "Select * from Passwords Where (UserName = @UserName)";
        var SQLCmd = new SqlCommand(SQLStr, (LocalSQLDBConnection ?? this.SQLDBConnection))
        {
            CommandTimeout = this.CommandTimeOut
        };
        SQLCmd.Parameters.Add("@UserName", SqlDbType.NVarChar).Value = (object)UserName ?? DBNull.Value;
        var myReader = (Microsoft.Data.SqlClient.SqlDataReader)await SQLCmd.ExecuteReaderAsync();
        // A missing user throws UMSException Code01 when ThrowException is set, and otherwise
        // yields an empty string.
        if (!myReader.HasRows)
        {
            myReader.Close();
            if (ThrowException)
            {
                throw new UMSException("User not found", null, UMSExceptionCode.Code01);
            }
            else
            {
                return "";
            }
        }
        myReader.Read();
        var EnCryptedPasswordFromDB = myReader["Password"].ToString();
        myReader.Close();

        var UserPassword = DeCryptPasswordFromDBString(EnCryptedPasswordFromDB);
        return UserPassword;
    }

    /// <summary>
    /// Takes password from running macro or script and saves in back to the system where it originated from. Saves it as initial password.
    /// </summary> 
    public async Task SaveInitialPassword(string UserName, string Password, SqlConnection LocalSQLDBConnection = null)
    {
        var LocalSQLDBConnection2 = LocalSQLDBConnection ?? await Connect2SQLServerNoErrorHandlingAsync();
        try
        {
        // Delete followed by Insert leaves exactly one UserInitialPasswords row per user. The
        // Students update copies the same password onto every Students row with that StudieNr,
        // which is where the batch query reads InitialPassword.
        var SQLStr = @"
Delete UserInitialPasswords Where (UserName = @UserName)
Insert Into UserInitialPasswords (UserName, Password) Values (@UserName, @Password)
Update Students Set InitialPassword = @Password Where (StudieNr = @UserName)
";
        var SQLCmd = new SqlCommand(SQLStr, LocalSQLDBConnection2)
        {
            CommandTimeout = this.CommandTimeOut
        };
        SQLCmd.Parameters.Add("@UserName", SqlDbType.NVarChar).Value = (object)UserName ?? DBNull.Value;
        SQLCmd.Parameters.Add("@Password", SqlDbType.NVarChar).Value = (object)Password ?? DBNull.Value;
        await SQLCmd.ExecuteNonQueryAsync();
        }
        finally
        {
        
        if (LocalSQLDBConnection == null)
        {
            LocalSQLDBConnection2.Close();
        }
        }
    }

    /// <summary>
    /// Delete initial password from database, both table UserInitialPasswords and Students.
    /// </summary> 
    public async Task DeleteSavedInitialPassword(string UserName)
    {
        // Always opens its own connection and disposes it, so a caller's connection is never
        // touched. It clears both places SaveInitialPassword writes, so InitialPassword in
        // Students reads NULL afterwards.
        SqlConnection LocalSQLDBConnection = await Connect2SQLServerNoErrorHandlingAsync();
        try
        {
            var SQLStr = @"
Delete UserInitialPasswords Where (UserName = @UserName)

Update Students Set InitialPassword = Null From Students Where (StudieNr = @UserName)
";
            var SQLCmd = new SqlCommand(SQLStr, LocalSQLDBConnection)
            {
                CommandTimeout = this.CommandTimeOut
            };
            SQLCmd.Parameters.Add("@UserName", SqlDbType.NVarChar).Value = (object)UserName ?? DBNull.Value;
            await SQLCmd.ExecuteNonQueryAsync();
        }
        finally
        {
            LocalSQLDBConnection?.Dispose();
        }
    }

    /// <summary>
    /// Saves a changed password through SPSavePasswordChange on the caller's connection with a
    /// fixed 60-second timeout. PasswordSystemsName.None is sent as an empty string instead of its
    /// description. Returns true on success and also when SQL Server reports that the password was
    /// the same. Any other SQL error is logged when Write2Log is set and rethrown as a plain
    /// Exception with the same message; exceptions other than SqlException are not caught.
    /// </summary>
    public async Task<bool> InsertPasswordIntoDB(string UserName, string Password, DateTime PwdChangedDato, SqlConnection NewSQLConnection, bool Write2Log, PasswordSystemsName IgnoreSystemName)
    {
        try
        {
            var IgnoreSystemNameStr = EnumHelper.GetEnumDescription(IgnoreSystemName);
            switch (IgnoreSystemName)
            {
                case PasswordSystemsName.None:
                    IgnoreSystemNameStr = "";
                    break;
            }
            SqlCommand cmd = new("SPSavePasswordChange")
            {
                CommandType = CommandType.StoredProcedure,
                Connection = NewSQLConnection,
                CommandTimeout = 60
            };
            cmd.Parameters.Add(new SqlParameter("@UserName", SqlDbType.NVarChar, 50));
            cmd.Parameters.Add(new SqlParameter("@Password", SqlDbType.NVarChar, 100));
            cmd.Parameters.Add(new SqlParameter("@ChangedDateTime", SqlDbType.DateTime));
            cmd.Parameters.Add(new SqlParameter("@IgnoreSystemName", SqlDbType.NVarChar, 100));
            cmd.Parameters["@UserName"].Value = UserName;
            cmd.Parameters["@Password"].Value = Password;
            cmd.Parameters["@ChangedDateTime"].Value = PwdChangedDato;
            cmd.Parameters["@IgnoreSystemName"].Value = IgnoreSystemNameStr;
            await cmd.ExecuteNonQueryAsync();
            cmd.Dispose();
        }
        catch (SqlException SqlEx)
        {
            // Only the first error in the collection decides the outcome: a "password was the
            // same" match breaks out and counts as success, and any other error throws at once.
            foreach (SqlError myError in SqlEx.Errors)
            {
                if (myError.Message.ToLower().Contains("password was the same"))
                {
                    if (Write2Log)
                    {
                        await Write2LogFileAsync("(" + GetActualAsyncMethodName("InsertPasswordIntoDB") + ") Username = " + UserName, myError.Message);
                    }
                    break;
                }
                else
                {
                    if (Write2Log)
                    {
                        await Write2LogFileAsync("(" + GetActualAsyncMethodName("InsertPasswordIntoDB") + ") SQL error - Set user password. Username = " + UserName, myError.Message, true);
                    }
                    if (SqlEx.InnerException != null)
                    {
                        throw new Exception(SqlEx.Message, SqlEx.InnerException);
                    }
                    else
                    {
                        throw new Exception(SqlEx.Message);
                    }
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Builds a random password whose length lies between MinimumLength and MaximumLength. Random
    /// distinct positions are reserved for each required character class, and the remaining
    /// positions are filled from opts.allChars.
    /// </summary>
    public string GeneratePassword(PasswordOptions opts)
    {
        // Initial pwd length can be between min and max length. If equal (min=max), then initial length = min
        int iPwdLength = opts.MinimumLength;
        if (opts.MinimumLength < opts.MaximumLength)
        {
            // GetInt32 excludes its upper bound, so the range min-1 to max-1 plus one gives min to
            // max inclusive: min 8 and max 12 yield 8 through 12. When MaximumLength is not above
            // MinimumLength, the length is exactly MinimumLength.
            iPwdLength = RandomNumberGenerator.GetInt32(opts.MinimumLength - 1, opts.MaximumLength) + 1;
        }

        // Check total length of password characters, compared to required to reserve positions 
        int intTotalCharsNeeded = opts.RequireLowercaseCount + opts.RequireUppercaseCount + opts.RequireDigitCount + opts.RequireNonAlphanumericCount;
        // Throws when the chosen length cannot hold all required characters: length 6 with 2
        // upper, 2 lower, 2 digits and 1 symbol needs 7. Because the length is random, a
        // MinimumLength below the required total fails only on some runs.
        if (iPwdLength < intTotalCharsNeeded)
        {
            throw new ArgumentException($"Required length {iPwdLength} is lower than required count {intTotalCharsNeeded}");
        }

        var GeneratedPassword = "";
        // CharSourcePositions starts as 0 to length-1, and each reservation removes its index, so
        // the four position lists never overlap.
        var CharSourcePositions = new List<int>();
        for (var i = 0; i < iPwdLength; i++)
        {
            CharSourcePositions.Add(i);
        }

        var UpperCasePositions = new List<int>();
        for (var i = 0; i < opts.RequireUppercaseCount; i++)
        {
            UpperCasePositions.Add(PasswordGetRandomValue(CharSourcePositions));
        }

        var LowerCasePositions = new List<int>();
        for (var i = 0; i < opts.RequireLowercaseCount; i++)
        {
            LowerCasePositions.Add(PasswordGetRandomValue(CharSourcePositions));
        }

        var DigitPositions = new List<int>();
        for (var i = 0; i < opts.RequireDigitCount; i++)
        {
            DigitPositions.Add(PasswordGetRandomValue(CharSourcePositions));
        }

        var SymbolPositions = new List<int>();
        for (var i = 0; i < opts.RequireNonAlphanumericCount; i++)
        {
            SymbolPositions.Add(PasswordGetRandomValue(CharSourcePositions));
        }

        // Since the position lists are disjoint, the if-else order does not matter: each index
        // gets one character from its own class, and unreserved indexes draw from allChars. Length
        // 10 with 2 upper and 2 digits reserves 4 indexes and fills the other 6 from allChars.
        for (var i = 0; i < iPwdLength; i++)
        {
            if (LowerCasePositions.Contains(i))
            {
                GeneratedPassword += PasswordGetRandomChar(opts.Lowercase);
            }
            else if (UpperCasePositions.Contains(i))
            {
                GeneratedPassword += PasswordGetRandomChar(opts.Uppercase);
            }
            else if (DigitPositions.Contains(i))
            {
                GeneratedPassword += PasswordGetRandomChar(opts.Digit);
            }
            else if (SymbolPositions.Contains(i))
            {
                GeneratedPassword += PasswordGetRandomChar(opts.NonAlphanumeric);
            }
            else
            {
                GeneratedPassword += PasswordGetRandomChar(opts.allChars);
            }
        }

        return GeneratedPassword;
    }

    /// <summary>
    /// Picks one character uniformly with the cryptographic generator; an empty string makes
    /// GetInt32 throw.
    /// </summary>
    private string PasswordGetRandomChar(string fullString)
    {
        var iRnd = RandomNumberGenerator.GetInt32(fullString.Length);
        return fullString.ToCharArray()[iRnd].ToString();
    }

    /// <summary>
    /// Get a location in the character array + remove it from original list.
    /// </summary>   
    private int PasswordGetRandomValue(List<int> posArray)
    {
        // Get a random location
        var intRand = RandomNumberGenerator.GetInt32(posArray.Count);

        // Eg. location = 4
        var posArrayRnd = posArray[intRand];

        // Remove location from list, so it cannot be reused
        posArray.RemoveAt(intRand);

        // The list must not be empty here, and GeneratePassword's length check leaves enough
        // indexes for every reservation.
        return posArrayRnd;
    }

    /// <summary>
    /// Records a started external process in PIDs. When the insert returns its new identity, a
    /// ProcessInstance with that ID is added to the caller's list so it can later be deleted by ID.
    /// ExternalProgram is stored in the table but not on the list entry.
    /// </summary>
    public async Task PIDs_Insert(int PID, UMSPrograms UMSProgram, ExternalPrograms ExternalProgram, List<ProcessInstance> PIDsList)
    {
        var SQLStr = $@"
Insert Into PIDs (PID, UMSProgram, ExternalProgram) Values ({PID}, {(int)UMSProgram}, {(int)ExternalProgram})
SELECT Convert(int, SCOPE_IDENTITY()) As ID
";
        var SQLCmd = new SqlCommand(SQLStr, SQLDBConnection)
        {
            CommandTimeout = this.CommandTimeOut
        };
        var myReader = (Microsoft.Data.SqlClient.SqlDataReader)await SQLCmd.ExecuteReaderAsync();
        if (myReader.HasRows)
        {
            myReader.Read();
            // SCOPE_IDENTITY returns a numeric value, and the Convert to int in the query is what
            // lets this int cast succeed.
            var ID = (int)myReader["ID"];
            myReader.Close();
            PIDsList.Add(new ProcessInstance
            {
                ID = ID,
                PID = PID,
                UMSProgram = UMSProgram
            });
        }
    }

    /// <summary>
    /// Removes the table row and the list entry with the same ID. For an ID missing from the list,
    /// Find returns null and Remove changes nothing.
    /// </summary>
    public async Task PIDs_Delete(int ID, List<ProcessInstance> PIDsList)
    {
        var SQLStr = $"Delete PIDs Where (ID = {ID})";
        var SQLCmd = new SqlCommand(SQLStr, SQLDBConnection)
        {
            CommandTimeout = this.CommandTimeOut
        };
        await SQLCmd.ExecuteNonQueryAsync();
        // Remove from list
        PIDsList.Remove(PIDsList.Find(x => x.ID == ID));
    }

    /// <summary>
    /// Loads every stored process for the program pair. ExternalProgram is filtered on but not
    /// copied onto the entries, so callers pass it again when killing.
    /// </summary>
    public async Task<List<ProcessInstance>> PIDs_Select(UMSPrograms UMSProgram, ExternalPrograms ExternalProgram)
    {
        var PIDs_SelectList = new List<ProcessInstance>();
        var SQLStr = $"Select * From PIDs Where (UMSProgram = {(int)UMSProgram}) And (ExternalProgram = {(int)ExternalProgram})";
        var SQLCmd = new SqlCommand(SQLStr, SQLDBConnection)
        {
            CommandTimeout = this.CommandTimeOut
        };
        var myReader = (SqlDataReader)await SQLCmd.ExecuteReaderAsync();
        while (myReader.Read())
        {
            var iMacro = new ProcessInstance()
            {
                ID = (int)myReader["ID"],
                PID = (int)myReader["PID"],
                UMSProgram = (UMSPrograms)myReader["UMSProgram"]
            };
            PIDs_SelectList.Add(iMacro);
        }
        myReader.Close();
        return PIDs_SelectList;
    }

    /// <summary>
    /// Kill given PID
    /// </summary>
    private void PIDs_KillProcess(int PID, ExternalPrograms ExternalProgram)
    {
        if (PID == 0)
        {
            return;
        }
        // Only iMacros and Excel map to a process name, and other values keep an empty name. The
        // process must have both the stored PID and that name, so a PID now used by another
        // program is left alone.
        string Str = "";
        switch (ExternalProgram)
        {
            case ExternalPrograms.iMacros:
                Str = "imacros";
                break;
            case ExternalPrograms.Excel:
                Str = "excel";
                break;            
        }
        var process = System.Diagnostics.Process.GetProcesses().FirstOrDefault(x => x.Id == PID && x.ProcessName.Equals(Str, StringComparison.OrdinalIgnoreCase));
        if (process != null)
        {
            if (!process.HasExited)
            {
                // Kill failures are ignored, for example when the process exits between the
                // HasExited check and Kill, or when access is denied. The Process object is
                // disposed either way.
                try
                {
                    process.Kill();
                }
                catch (Exception)
                {
                }
            }
            process.Dispose();
        }
    }

    /// <summary>
    /// loop through all stored PID/ProcessInstance(ID) combinations and delete them from UsersDB table PIDs + kills the process.
    /// </summary>
    public async Task PIDs_KillProcesses(List<ProcessInstance> PIDsList, ExternalPrograms ExternalProgram)
    {
        if (PIDsList.Count > 0)
        {
            // Walks backwards because PIDs_Delete removes the entry from this same list, and a
            // forward loop would skip the element that moves into the freed index. Each row is
            // deleted from the table even when no matching process was found.
            for (var Counter = PIDsList.Count - 1; Counter >= 0; Counter--)
            {
                PIDs_KillProcess(PIDsList[Counter].PID, ExternalProgram);
                await PIDs_Delete(PIDsList[Counter].ID, PIDsList);
            }
        }
    }

    public async Task PIDs_KillAll(UMSPrograms UMSProgram, ExternalPrograms ExternalProgram)
    {
        // Reads the instances from the table rather than from a caller's list, so every row stored
        // for the program pair is covered.
        var PIDsList = await PIDs_Select(UMSProgram, ExternalProgram);
        await PIDs_KillProcesses(PIDsList, ExternalProgram);
    }

    /// <summary>
    /// Run external executable with output in Log window.
    /// </summary>   
    public void RunProgramWithOutputToLog(string Path, string Filename, List<string> arguments)
    {
        // ProgramErrorString is reset first because ErrorDataHandler appends to it, and the check
        // after exit throws on any text collected.
        ProgramErrorString = "";
        // FileName is built from the Path parameter, while WorkingDirectory uses the instance's
        // Path member, which the parameter hides inside this method.
        var myProcess = new System.Diagnostics.ProcessStartInfo
        {
            FileName = Path + "\\" + Filename,
            WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden,
            CreateNoWindow = false,
            WorkingDirectory = this.Path,
            RedirectStandardOutput = true,
            RedirectStandardError = true
        };
        if (!string.IsNullOrWhiteSpace(LogFilePostFix))
        {
            // The log postfix switch comes first, ahead of the caller's arguments. ArgumentList
            // quotes each entry separately, so arguments with spaces need no manual quoting.
            myProcess.ArgumentList.Add($"/{IniFileParameterName}:{LogFilePostFix}");
        }
        foreach (var argument in arguments)
        {
            myProcess.ArgumentList.Add(argument);
        }
        using var proc = System.Diagnostics.Process.Start(myProcess);
        proc.ErrorDataReceived += ErrorDataHandler;
        proc.OutputDataReceived += OutputDataHandler;
        // Reading both streams asynchronously keeps the child from blocking on a full pipe.
        // WaitForExit without a timeout also waits for the redirected streams to reach their end,
        // so all lines are handled before the check below.
        proc.BeginOutputReadLine();
        proc.BeginErrorReadLine();
        proc.WaitForExit();
        proc.CancelOutputRead();
        proc.CancelErrorRead();
        // Any standard-error text, even a warning, becomes an exception that carries all collected
        // lines.
        if (!string.IsNullOrWhiteSpace(ProgramErrorString))
        {
            throw new Exception(ProgramErrorString);
        }
    }

    //Read the error output
    private void ErrorDataHandler(object sendingProcess, System.Diagnostics.DataReceivedEventArgs errLine)
    {
        // Null Data marks the end of the error stream.
        if (errLine.Data != null)
        {            
            this.ProgramErrorString += errLine.Data + Environment.NewLine;
        }
    }

    //Read the standard output
    private void OutputDataHandler(object sendingProcess, System.Diagnostics.DataReceivedEventArgs Line)
    {
        // Empty output lines are not written to the log.
        if (!string.IsNullOrEmpty(Line.Data))
        {
            Write2LogFile(Line.Data);
        }
    }
}
