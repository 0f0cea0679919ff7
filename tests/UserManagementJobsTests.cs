/*
 * Integration tests for the user management library over a real SQL connection. Each database test
 * calls StartAsync, which writes a fresh ini file and runs Init. It then checks start-up, mail,
 * SQL, schema, logging, look-ups and run control. Row reads results back through its own SqlClient
 * connection, without going through the library. Inserted data is marked with "u17" so it can be
 * told apart in the shared database. The utility tests construct the class with (false, "") and
 * never call Init.
 */
using System.Data;
using System.Diagnostics;
using System.Text;
using Microsoft.Data.SqlClient;
using UMS;
using UMS.Common;
using UMS.Data.Models;
using UMS.EnumAttributes;
using UMS.Metadata;
using UserManagement;
using Xunit;
using UserMgmt = UserManagement.UserManagement;

namespace EnterpriseApplications.Tests
{
    // The user management library's start-up, SQL and schema helpers, logs, look-ups, run control and utilities, each
    // started as a program starts it: new UserManagement() + Init(ini file), against the SQL Server stand-in.
    [Collection("SqlServer")]
    public class UserManagementJobsTests
    {
        /// <summary>
        /// Supplied by xUnit from the "SqlServer" collection, so every test in the collection uses
        /// the same database.
        /// </summary>
        private readonly SqlServerFixture db;

        public UserManagementJobsTests(SqlServerFixture db)
        {
            this.db = db;
        }

        /// <summary>Writes a plain UserManagement.ini in a folder of its own beside the program and starts from it.</summary>
        private async Task<UserMgmt> StartAsync(string logPostFix, string database = null)
        {
            // A new folder with a Guid in "N" form (32 hex digits) means each start reads only the
            // ini file written here.
            string folder = "u17-" + Guid.NewGuid().ToString("N");
            Directory.CreateDirectory(Path.Combine(AppContext.BaseDirectory, folder));
            // Only null falls back to the fixture's database. Passing "" writes "DatabaseName = "
            // with no value.
            File.WriteAllLines(Path.Combine(AppContext.BaseDirectory, folder, "UserManagement.ini"),
                [$"SQLServer = {db.Server}", $"DatabaseName = {database ?? db.Database}", $"SQLUser = {db.User}", $"SQLPassword = {db.Password}"]);
            // Set before Init. The log test later builds the log file name from this postfix.
            var um = new UserMgmt { LogFilePostFix = logPostFix };
            await um.Init(folder + "/UserManagement.ini");
            return um;
        }

        private object[] Row(string sql, params object[] values)
        {
            using var connection = new SqlConnection(db.ConnectionString);
            connection.Open();
            using var command = new SqlCommand(sql, connection);
            for (int i = 0; i < values.Length; i++)
            {
                command.Parameters.AddWithValue("@p" + i, values[i]);
            }
            using var reader = command.ExecuteReader();
            if (!reader.Read())
            {
                return null;
            }
            var row = new object[reader.FieldCount];
            // SQL NULLs arrive as DBNull.Value, which is why assertions compare against
            // DBNull.Value.
            reader.GetValues(row);
            return row;
        }

        [Fact]
        public async Task StartUpReadsTheIniFileAndLoadsTheAccounts()
        {
            db.Execute("INSERT INTO MailAccounts (Description, MailAccountFrom, MailAccountMailServer, PortNumber, UseSSL, MailProvider, UseGraph) VALUES ('u17 mail', 'noreply@u17.example', 'smtp.u17.example', 2525, 1, 0, 1)");
            int mailId = Convert.ToInt32(Row("SELECT Mail_ID FROM MailAccounts WHERE Description = 'u17 mail'")[0]);
            db.Execute("INSERT INTO DomainAccounts (Description, Domain, DomainUser, DisplayNameOnWeb, ShowOnWeb, MailAccount_ID) VALUES ('u17', 'U17.Example', 'svc', 'U17', 1, @p0)", mailId);
            // IF NOT EXISTS keeps a single row in this shared table however many tests insert one.
            db.Execute("IF NOT EXISTS (SELECT 1 FROM Table_DatabaseInformation) INSERT INTO Table_DatabaseInformation (EncryptLogins) VALUES (0)");
            db.Execute("IF NOT EXISTS (SELECT 1 FROM SMSServerSettings) INSERT INTO SMSServerSettings (CountryCode, LocalNumberLength) VALUES ('370', 8)");
            // An earlier row may already be there, so the expected SMS values are read from the
            // database rather than taken from the literal.
            object[] sms = Row("SELECT TOP 1 CountryCode, LocalNumberLength FROM SMSServerSettings");

            var um = await StartAsync("u17 start");

            // The ini file was written with four lines, so "Version = 1" must have been added to
            // it by Init.
            Assert.Contains("Version = 1", File.ReadAllText(um.PathToIniFile));
            // Lower-case "u17.example" finds the account stored as "U17.Example".
            DomainAccount domain = um.GetDomainAccount("u17.example");
            Assert.Equal("svc", domain.Username);
            // The domain account carries its linked mail account with the UseGraph and port values
            // inserted above.
            Assert.True(domain.MailAccount.UseGraph);
            Assert.Equal(2525, domain.MailAccount.PortNumber);
            Assert.Equal("smtp.u17.example", um.GetMailAccount(mailId).MailServer);
            Assert.Equal(sms[0], um.CountryCode);
            Assert.Equal(sms[1], um.LocalNumberLength);
            // Closes the connections before the second start is attempted.
            um.CloseSQLConnections();

            // A mistake: an ini file that names no database.
            var ex = await Assert.ThrowsAsync<Exception>(() => StartAsync("u17 start", database: ""));
            // The error message names the missing key as "databasename".
            Assert.Contains("databasename", ex.Message);
        }

        [Fact]
        public async Task AStatusMailGoesToTheTemplatesMailAccount()
        {
            using var mailbox = new SmtpStandIn.Mailbox();
            db.Execute("INSERT INTO MailAccounts (Description, MailAccountMailServer, MailAccountFrom, MailAccountTo, PortNumber) VALUES ('u17 status', '127.0.0.1', 'ums@u17.example', 'drift@u17.example', @p0)", mailbox.Port);
            // The template row ties the template name to the mail account through Mail_ID.
            db.Execute("INSERT INTO ConfigurationTable (Template, Mail_ID) SELECT 'u17status', Mail_ID FROM MailAccounts WHERE Description = 'u17 status'");
            db.Execute("IF NOT EXISTS (SELECT 1 FROM LicenseKeys) INSERT INTO LicenseKeys (CompanyName, CustomerID) VALUES ('u17', 1717)");
            var um = await StartAsync("u17 status");

            // The template name picks the mail account. The expected subject is the second
            // argument, then " - ", then the license CustomerID, for example "Import - 1717" when
            // that row is the one present.
            await um.SendStatusMail("u17status", "Import", "120 elever");
            var mail = Assert.Single(mailbox.Messages).Message;
            Assert.Equal(("ums@u17.example", "drift@u17.example", $"Import - {Row("SELECT TOP 1 CustomerID FROM LicenseKeys")[0]}"), (mail.From.ToString(), mail.To.ToString(), mail.Subject));
            um.CloseSQLConnections();
        }

        [Fact]
        public async Task SqlPlumbingInsertsUpdatesAndReportsMessages()
        {
            var um = await StartAsync("u17 sql");
            // SQLCommandAsync runs raw DDL through the library's connection.
            await um.SQLCommandAsync("CREATE TABLE U17_Plumbing (ID int IDENTITY(1,1) NOT NULL PRIMARY KEY, Name nvarchar(100) NULL, Amount int NULL)");

            // Id 0 inserts and returns the new identity. Passing that id back updates the same row
            // and returns it unchanged.
            int id = await um.SaveToDB(0, "U17_Plumbing", [new SqlParameter("Name", "first"), new SqlParameter("Amount", 1)]);
            Assert.Equal(id, await um.SaveToDB(id, "U17_Plumbing", [new SqlParameter("Name", "renamed"), new SqlParameter("Amount", null)]));
            // The parameter given a null value is stored as NULL.
            Assert.Equal(new object[] { "renamed", DBNull.Value }, Row("SELECT Name, Amount FROM U17_Plumbing WHERE ID = @p0", id));

            // Only PRINT output produced between adding and removing the handler is collected, and
            // the text is still readable after removal.
            um.SQLDBConnection_Add_InfoHandler();
            await um.SQLCommandAsync("PRINT 'u17 says hello'");
            um.SQLDBConnection_Remove_InfoHandler();
            Assert.Contains("u17 says hello", um.SQLDBConnection_InfoHandler_Message());

            var batch = new StringBuilder("INSERT INTO U17_Plumbing (Name, Amount) VALUES ('batch', 2)");
            // With true, the builder is emptied once its SQL has run.
            await um.PerformSQLNewConnectionNoErrorHandlingAsync(batch, true);
            Assert.Equal(0, batch.Length);

            var table = new DataTable();
            table.Columns.Add("Name");
            table.Columns.Add("amount", typeof(int));
            table.Rows.Add("bulk", 3);
            // The DataTable's "amount" column lands in Amount despite the different case. Worked
            // totals: three rows ("renamed" with NULL, "batch" with 2, "bulk" with 3) give COUNT 3
            // and SUM 5.
            await um.PerformSQLAsync(table, "U17_Plumbing");
            Assert.Equal(new object[] { 3, 5 }, Row("SELECT COUNT(*), SUM(Amount) FROM U17_Plumbing"));

            // A mistake: a table that doesn't exist.
            await Assert.ThrowsAsync<SqlException>(() => um.SaveToDB(0, "U17_NoSuchTable", [new SqlParameter("Name", "x")]));
        }

        /// <summary>
        /// CreateTable turns these properties into columns after a leading ID. FieldLength 50
        /// becomes the Name column's MaxLength, and FieldName "Started" gives the Start property
        /// its column name.
        /// </summary>
        public class U17Row
        {
            [DBField(FieldLength = 50, AllowNull = false)]
            public string Name { get; set; }
            public int? Amount { get; set; }
            public bool Active { get; set; }
            [DBField(FieldName = "Started")]
            public DateTime? Start { get; set; }
            public UserTypes Kind { get; set; }
        }

        [Fact]
        public async Task SchemaHelpersCreateCopyInspectAndDropTables()
        {
            var um = await StartAsync("u17 schema");
            await um.CreateTable(typeof(U17Row), "U17_Source", true);

            Assert.True(await um.DoesTableExist("U17_Source"));
            // Table and column names match regardless of case.
            Assert.True(await um.DoesColumnExistInTableAsync("u17_source", "started"));
            Assert.Equal(["ID", "Name", "Amount", "Active", "Started", "Kind"], await um.GetTableFieldNamesAsync("U17_Source"));
            // The returned shape leaves out ID as well as the named column "Kind".
            DataTable shape = um.GetTable("U17_Source", ["Kind"]);
            Assert.Equal(["Name", "Amount", "Active", "Started"], shape.Columns.Cast<DataColumn>().Select(x => x.ColumnName));
            Assert.Equal(50, shape.Columns["Name"].MaxLength);
            Assert.Equal(typeof(bool), shape.Columns["Active"].DataType);
            // The creation time only has to fall within five minutes of now.
            Assert.InRange(await um.GetTableCreatedDate("U17_Source"), DateTime.Now.AddMinutes(-5), DateTime.Now.AddMinutes(5));

            await um.SQLCommandAsync("INSERT INTO U17_Source (Name, Amount, Active, Kind) VALUES ('a', 1, 1, 1), ('b', 2, 0, 0)");
            await um.SQLCommandAsync("CREATE TABLE U17_Copy (ID int IDENTITY(1,1) NOT NULL PRIMARY KEY, Name nvarchar(50) NULL, Amount int NULL, Extra nvarchar(10) NULL)");
            // Only the row with Name 'a' is copied, and Amount, though present in both tables, is
            // excluded and stays NULL. The copy gets one row whose Amount is NULL.
            await um.CopyTable_Execute("U17_Source", "U17_Copy", ["Amount"], "Name = 'a'");
            Assert.True(await um.DoesTableHaveRows("U17_Copy"));
            Assert.Equal(new object[] { 1, "a", DBNull.Value }, Row("SELECT COUNT(*), MAX(Name), MAX(Amount) FROM U17_Copy"));

            await um.SQLCommandAsync("CREATE INDEX IX_U17_Copy_Name ON U17_Copy (Name)");
            // Index and table names match regardless of case.
            Assert.True(await um.DoesIndexExist("ix_u17_copy_name", "u17_copy"));
            await um.DeleteAllIndexesFromTable("u17_copy");
            Assert.False(await um.DoesIndexExist("IX_U17_Copy_Name", "U17_Copy"));
            await um.DeleteTable("u17_copy");
            Assert.False(await um.DoesTableExist("U17_Copy"));

            // SQLite keeps no statistics and U17_Source has no foreign keys: nothing to drop.
            await um.DeleteStatisticsFromTable("U17_Source", "Name");
            // The source table has no foreign keys, so this call just has to complete.
            await um.DeleteAllForeignKeyConstraintsFromTable("U17_Source");
            Assert.True(await um.DoesStoredProcedureExistAsync("SP_Get_MetaDataNew"));
            db.Execute("INSERT INTO ConfigurationTable (Template, LastModified) VALUES ('u17', '2031-01-02 03:04:05')");
            // The far-future LastModified inserted here is the maximum across ConfigurationTable.
            Assert.Equal(new DateTime(2031, 1, 2, 3, 4, 5), await um.GetTemplateMaxLastModifiedDate());
            // A table of that name exists, but it is not a view.
            Assert.False(await um.DoesViewExistAsync("U17_Source"));

            // One row is 200 days old and one is new; the clean-up removes the old one and keeps
            // the new one.
            db.Execute("INSERT INTO Moodle_RemoveLog (Name, WhenRemoved) VALUES ('u17 old', DATEADD(day, -200, GETDATE())), ('u17 new', GETDATE())");
            await um.CleanUpRemoveLog(UMSPrograms.Moodle);
            Assert.Equal(new object[] { 1, "u17 new" }, Row("SELECT COUNT(*), MAX(Name) FROM Moodle_RemoveLog WHERE Name LIKE 'u17%'"));
            // A program that keeps no remove log has nothing to clean up.
            await um.CleanUpRemoveLog(UMSPrograms.MitCollege);

            // A mistake: a table that doesn't exist.
            Assert.False(await um.DoesTableExist("U17_NoSuchTable"));
            // A missing source table gives an empty string instead of an exception.
            Assert.Equal("", await um.CopyTable("U17_NoSuchTable", "U17_Source", []));
        }

        [Fact]
        public async Task LogLinesAndErrorsGoToTheLogFileAndTheJobLog()
        {
            var um = await StartAsync("u17 log");
            // The log file name is Path + ScriptName + " " + the postfix + ".Log".
            string logFile = um.Path + um.ScriptName + " u17 log.Log";
            await um.Write2LogFileAsync("Step one");
            // The message and its details are written three tabs apart.
            um.Write2LogFile("Step two", "details");
            // True marks the line as an error. It then shows up in GlobalProgramErrorMailBody and
            // in the JobLogs row flagged HasErrors.
            await um.Write2LogFileAsync("(U17Job) Error", "u17 went wrong", true);
            // Writes "Program Finished Running" and the JobLogs row, so it has to come before
            // either is read.
            await um.CloseProgramAsync();

            string log = File.ReadAllText(logFile);
            Assert.Contains("Step two\t\t\tdetails", log);
            Assert.Contains("Program Finished Running", log);
            Assert.Contains("u17 went wrong", um.GlobalProgramErrorMailBody);
            // The job row is found by the program's ScriptName and by the error text inside its
            // log.
            object[] job = Row("SELECT HasErrors, OccuredErrors, Log FROM JobLogs WHERE ProgramName = @p0 AND Log LIKE '%u17 went wrong%'", um.ScriptName);
            Assert.Equal(true, job[0]);
            Assert.Contains("(U17Job) Error", (string)job[1]);
            Assert.Contains("Step one", (string)job[2]);

            // A mistake: writing after the program has closed its log is ignored.
            await um.Write2LogFileAsync("u17 after close");
            Assert.DoesNotContain("u17 after close", File.ReadAllText(logFile));
        }

        [Fact]
        public async Task LookUpsReadTheUsersData()
        {
            // Two rows for one user: the primary Students template with an address and an empty
            // InternalPhone, and a Courses row that holds only InternalPhone '5555'.
            db.Execute(@"INSERT INTO Students (StudieNr, UserTypes_ID, Template, PrimaryTemplate, TemplateNumber, PrimaryTemplateNumber, City, PostNummer, Sted, Adresse, MobilePhone, PhoneNumber, InternalPhone, PrivateMail, AdminSystems_ID, UserDomain, Fornavne) VALUES
('u17look', 1, 'Students', 'Students', 7, 7, 'Vilnius', '01100', 'Senamiestis', 'Gedimino 1', '+370 612 34567', '', '', '', 3, 'u17.example', 'Ona'),
('u17look', 1, 'Courses', 'Students', 8, 7, NULL, NULL, NULL, NULL, NULL, NULL, '5555', NULL, 5, 'u17.example', 'Ona')");
            db.Execute("INSERT INTO ActivitiesSMSPhoneNumbers (UserName, PhoneNumber, Email) VALUES ('u17look', '', 'ona@u17.example')");
            // Builds the AD attribute chain: a String attribute "u17l" of length 10, whose value
            // is PreDBField 'City: ' followed by the City field, configured on template Students
            // number 7.
            db.Execute(@"DECLARE @Type int, @Attribute int, @How int, @Set int
INSERT INTO ADAttributeTypes (ADAttributeTypeName) VALUES ('String') SET @Type = SCOPE_IDENTITY()
INSERT INTO ADAttributes (ADAttributeName, ADAttributeLength, ADAttributeType_ID) VALUES ('u17l', 10, @Type) SET @Attribute = SCOPE_IDENTITY()
INSERT INTO HowToUpdate (HowToUpdateName) VALUES ('First found occurrence') SET @How = SCOPE_IDENTITY()
INSERT INTO ADAttributesConfigurationTable (Description) VALUES ('u17') SET @Set = SCOPE_IDENTITY()
INSERT INTO ADAttributes_HowToUpdate_ConfigurationTable (ADAttributes_ID, ADAttribute_ID, HowToUpdate_ID, PreDBField, DBField) VALUES (@Set, @Attribute, @How, 'City: ', 'City')
INSERT INTO ConfigurationTable (Template, Number, ADAttributes_ID) VALUES ('Students', 7, @Set)");
            db.Execute("INSERT INTO MetadataSettings (MetadataProgram, SettingsID, KeyName, DBField, Required) VALUES (4, 17, 'town', 'City', 1), (4, 17, 'desk', 'InternalPhone', 0)");
            db.Execute("IF NOT EXISTS (SELECT 1 FROM Table_DatabaseInformation) INSERT INTO Table_DatabaseInformation (EncryptLogins) VALUES (0)");
            // "Yes" and "No" are read back as the pair (true, false).
            db.Execute("UPDATE Table_DatabaseInformation SET DatabaseVersion = '7.1', UseSLI = 'Yes', SLI_Employee_And_Student_Account = 'No'");
            var um = await StartAsync("u17 lookup");
            Assert.Equal("7.1", await um.GetDatabaseVersion());
            Assert.Equal((true, false), await um.GetSLISettings());

            UserInformation info = await um.GetUserInformation("u17look", UserTypes.Student);
            // InternalPhone is empty on the primary row, so '5555' is taken from the Courses row,
            // while the address parts come from the primary row.
            Assert.Equal(("Vilnius", "01100", "Senamiestis", "5555"), (info.City, info.PostalCode, info.Area, info.InternalPhone));
            Assert.Equal("+370 612 34567", await um.GetPhoneNumber("u17look"));
            // A user with no data is left out of the result rather than returned empty.
            Assert.Equal(["u17look"], (await um.GetPhoneNumbes(["u17look", "u17nobody"])).Select(x => x.Username));
            ContactInfo contact = await um.GetContactInfo("u17look");
            // The phone number comes from Students and the email from ActivitiesSMSPhoneNumbers,
            // where the phone number is empty.
            Assert.Equal(("+370 612 34567", "ona@u17.example", false), (contact.PhoneNumber, contact.Email, contact.DeniedSMS));
            // Both rows add an admin system (3 and 5). The result is sorted because only its
            // content is asserted.
            Assert.Equal([(AdminSystems)3, (AdminSystems)5], (await um.GetAdminSystems("u17look")).Order());
            // The stored number, with its plus sign and spaces, matches the bare digit string.
            Assert.Equal(new Tuple<string, string>("u17look", "u17.example"), await um.GetUsernameAndDomainFromMobilePhoneNumber("37061234567"));
            Assert.Equal("Vilnius", await um.GetValueFromStudentsTable("u17look", "City", UserTypes.Student));
            Assert.Equal("Ona", (await um.GetAllUsersInformationFromStudentsTable(UserTypes.Student, UMSPrograms.UMS, "u17look")).Single().FirstName);
            // A row with NULL StudieNr checks that listing all users copes with it. It is deleted
            // in finally so later tests don't see it.
            db.Execute("INSERT INTO Students (StudieNr, UserTypes_ID, Fornavne) VALUES (NULL, 1, 'u17unnamed')");
            try
            {
                Assert.Contains("u17look", (await um.GetAllUsersInformationFromStudentsTable(UserTypes.Student, UMSPrograms.UMS)).Select(x => x.UserName));
            }
            finally
            {
                db.Execute("DELETE FROM Students WHERE Fornavne = 'u17unnamed'");
            }

            AD_Attribute attribute = await um.GetADAttributeFromDB("u17look", "u17l", "user");
            // Worked value: "City: " (6 characters) + "Vilnius" is cut to the attribute length 10,
            // giving "City: Viln".
            Assert.Equal(("u17l", "City: Viln", "City"), (attribute.Name, attribute.Value, attribute.DBField));
            // The attribute is configured for "user" objects only, so the check for "group"
            // returns false.
            Assert.True(await um.CheckIfADAttributeIsUsedOnTemplate("Students", "u17l", "user"));
            Assert.False(await um.CheckIfADAttributeIsUsedOnTemplate("Students", "u17l", "group"));

            var metadata = await um.GetMetadataAsync(new MetadataOptions { MetadataProgram = 4, SettingsID = 17, Username = "u17look" }, um.SQLDBConnection);
            // The required "town" key is found. The optional "desk" key reads the primary row's
            // empty InternalPhone.
            Assert.Equal([("town", "Vilnius", true, "Students"), ("desk", "", false, "Students")], metadata.Select(x => (x.KeyName, x.Value, x.FoundInTable, x.Template)));
            metadata = await um.GetMetadataAsync(new MetadataOptions { MetadataProgram = 4, SettingsID = 17, Username = "u17look", JoinValues = "True", Separator = ";" }, um.SQLDBConnection);
            // With JoinValues the two rows' InternalPhone values ('' and '5555') join to just
            // "5555", with no separator left in front.
            Assert.Equal("5555", metadata[1].Value);

            // A mistake: a user who isn't in Students.
            var ex = await Assert.ThrowsAsync<UMSException>(() => um.GetValueFromStudentsTable("u17nobody", "City", UserTypes.Student));
            Assert.Equal(UMSExceptionCode.NoUserInStudents, ex.ExceptionCode);
        }

        [Fact]
        public async Task FailsafeTaskTimesAndProcessesControlTheRuns()
        {
            db.Execute("IF NOT EXISTS (SELECT 1 FROM Failsafe) INSERT INTO Failsafe (GetStudentsAllow2Run) VALUES (0)");
            var um = await StartAsync("u17 run");

            // Value 1 reads back as not allowed, and value 2 as allowed.
            await um.Failsafe_SetAllow2Run(UMSPrograms.GetStudents, 1);
            Assert.False(await um.Failsafe_GetAllow2Run(UMSPrograms.GetStudents));
            await um.Failsafe_SetAllow2Run(UMSPrograms.GetStudents, 2);
            Assert.True(await um.Failsafe_GetAllow2Run(UMSPrograms.GetStudents));
            await um.Failsafe_InsertLog(UMSPrograms.GetStudents, "u17 hangs");
            // The program is stored by its enum name.
            Assert.Equal("GetStudents", Row("SELECT UMSProgram FROM FailSafe_Log WHERE ErrorText = 'u17 hangs'")[0]);

            await um.UpdateTasksLastRun("u17 task");
            // Updating twice leaves a single row for the task, holding the latest time.
            await um.UpdateTasksLastRun("u17 task");
            Assert.InRange(await um.GetTasksLastRun("u17 task"), DateTimeOffset.Now.AddMinutes(-1), DateTimeOffset.Now.AddMinutes(1));
            Assert.Equal(1, Row("SELECT COUNT(*) FROM TasksLastRun WHERE TaskName = 'u17 task'")[0]);

            var pids = new List<ProcessInstance>();
            await um.PIDs_Insert(Environment.ProcessId, UMSPrograms.UMS, ExternalPrograms.Excel, pids);
            // The inserted row records the current process ID.
            Assert.Equal([Environment.ProcessId], (await um.PIDs_Select(UMSPrograms.UMS, ExternalPrograms.Excel)).Select(x => x.PID));
            // This process isn't Excel, so it lives on; its row goes.
            await um.PIDs_KillAll(UMSPrograms.UMS, ExternalPrograms.Excel);
            Assert.Empty(await um.PIDs_Select(UMSPrograms.UMS, ExternalPrograms.Excel));

            string self = Process.GetCurrentProcess().ProcessName;
            // The test host's own process name must be found as running, at least once.
            Assert.True(um.CheckIfProgramIsRunning(self));
            Assert.True(um.CheckIfProgramIsRunningNumberOfTime(self) >= 1);
            Assert.True(um.CheckIfProgramRunningWithParams("", self));

            // A mistake: a task that never ran and a program that doesn't run.
            Assert.Equal(DateTimeOffset.MinValue, await um.GetTasksLastRun("u17 never ran"));
            Assert.False(um.CheckIfProgramIsRunning("u17-no-such-program"));
        }

        public class U17Item
        {
            public string Name { get; set; }
            public int Count { get; set; }
        }

        [Fact]
        public void UtilitiesConvertCheckAndSplit()
        {
            // These helpers need no database, so Init is never called.
            var um = new UserMgmt(false, "");
            // Hex with a "0x" or "&H" prefix and exponent notation all count as numeric.
            Assert.True(um.IsNumeric("0x1F") && um.IsNumeric("&H1F") && um.IsNumeric("1e3"));
            Assert.True(um.OnlyDigits("0123") && !um.OnlyDigits("12a"));
            // With false, a value with a decimal part is rejected.
            Assert.True(um.IsNumber("-12.5") && !um.IsNumber("12.5", false));
            // <, & and ' are escaped, and ConvertXML2String reverses the escaping.
            Assert.Equal("a&lt;b &amp; &apos;c&apos;", um.ConvertString2XML("a<b & 'c'"));
            Assert.Equal("a<b & 'c'", um.ConvertXML2String(um.ConvertString2XML("a<b & 'c'")));
            // The object goes through XML and back, keeping the escaped "<" in Name.
            var item = (U17Item)um.ConvertToClass(um.ConvertObjectToXmlString(new U17Item { Name = "x<y", Count = 3 }), new U17Item());
            Assert.Equal(("x<y", 3), (item.Name, item.Count));
            Assert.Equal("Creme brulee Siauliai", um.RemoveDiacritics("Crème brûlée Šiauliai"));
            // The string is read as day-month-year with '-' between the parts.
            Assert.Equal(new DateTime(2026, 3, 5), um.ConvertStringToDate("5-3-2026"));
            // Chunks of size 2 from five items leave a shorter last chunk holding only 5.
            Assert.Equal([[1, 2], [3, 4], [5]], UserMgmt.ChunkifyList([1, 2, 3, 4, 5], 2));

            // A mistake: a date in another form.
            Assert.Throws<IndexOutOfRangeException>(() => um.ConvertStringToDate("2026/03/05"));
        }

        [Fact]
        public void LinesEndAtLineBreaksOutsideQuotes()
        {
            // The first line holds a CRLF inside quotes, then a real CRLF, then "b".
            var text = new StringBuilder("a;\"x\r\ny\"\r\nb");
            int index = 0;
            var um = new UserMgmt(false, "");
            // The quoted CRLF stays inside the line; the unquoted one ends it, and index moves
            // past it.
            Assert.Equal("a;\"x\r\ny\"", um.ReadNextLine(text, ref index, "\""));
            Assert.Equal("b", um.ReadNextLine(text, ref index, "\""));
            // Once the text is used up, null is returned.
            Assert.Null(um.ReadNextLine(text, ref index, "\""));
        }

        [Fact]
        public void IniKeysOfOddLengthObfuscateAndReadBack()
        {
            var um = new UserMgmt(false, "");
            // Applying CryptVBS twice with the same three-character key gives back the input,
            // quote and equals sign included.
            Assert.Equal("p'w=1", um.CryptVBS(um.CryptVBS("p'w=1", "odd"), "odd"));
        }
    }
}
