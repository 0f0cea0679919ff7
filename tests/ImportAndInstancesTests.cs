/*
 * Exercises UserManagement's import staging and ini-file instance running directly against the
 * shared SQL Server of the SqlServer collection. Each test inserts its own rows, numbered 1901 to
 * 1904 or named with a "u19" prefix so its queries see only them. It then starts a UserManagement
 * from ImportAndInstances.ini, calls a few of its methods and reads the outcome back with Scalar.
 * The instance test instead hands the runner two small types that record each run in the static
 * Runs bag.
 */
using System.Collections.Concurrent;
using System.Data;
using Microsoft.Data.SqlClient;
using UMS.Common;
using UMS.Common.IniFileSettings;
using Xunit;

namespace EnterpriseApplications.Tests
{
    /// <summary>Import staging (guest, multiple and hospital users, export rows, custom SQL, bulk write) and the ini-file instance runner.</summary>
    [Collection("SqlServer")]
    public class ImportAndInstancesTests
    {
        private readonly SqlServerFixture sql;

        public ImportAndInstancesTests(SqlServerFixture sql)
        {
            this.sql = sql;
        }

        private Task<UserManagement.UserManagement> StartAsync() => sql.StartUserManagementAsync("ImportAndInstances.ini");

        /// <summary>
        /// Asserts compare against int for COUNT(*), bool for bit columns and string for text,
        /// since Assert.Equal on object needs the returned type to match as well as the value.
        /// </summary>
        private object Scalar(string query, params object[] values) => sql.Scalar(query, values);

        [Fact]
        public async Task GuestAndMultipleUsersAreStagedOnceAndExpiredOnesDeleted()
        {
            // Template 1901 ties the guest and multiple users below to this configuration, whose
            // FQDNAddUser becomes the staged guest's UserDomain and its activity's domain.
            sql.Execute("INSERT INTO ConfigurationTable (Template, Number, FQDNAddUser, DisableUsersNumericUpDown) VALUES ('U19Guests', 1901, 'guests.example', 2)");
            sql.Execute("INSERT INTO GuestUsers (ConfigurationTable_ID, UserName, FirstName, LastName, StartDato, EndDato, CompanyName) VALUES (1901, 'u19guest', 'Gitte', 'Gæst', @p0, @p1, 'Firma')", DateTime.Today.AddDays(-1), DateTime.Today.AddDays(30));
            sql.Execute("INSERT INTO GuestUsers (ConfigurationTable_ID, UserName, FirstName, LastName, EndDato) VALUES (1901, 'u19gone', 'Gone', 'Guest', @p0)", DateTime.Today.AddDays(-3));
            // Matched to the guest by user name, this number ends up in the staged
            // WorkPhoneNumber.
            sql.Execute("INSERT INTO ActivitiesSMSPhoneNumbers (UserName, PhoneNumber) VALUES ('u19guest', '+4512345678')");
            sql.Execute("INSERT INTO MultipleUsers (ConfigurationTable_ID, UserName, GroupName, EndDato) VALUES (1901, 'u19multi', 'U19Group', NULL)");
            sql.Execute("INSERT INTO MultipleUsers (ConfigurationTable_ID, UserName, GroupName, EndDato) VALUES (1901, 'u19old', 'U19Group', @p0)", DateTime.Today.AddDays(-1));
            var um = await StartAsync();

            // Running the copy twice checks that it doesn't stage the guest again: one Students
            // row is asserted below.
            await um.CopyGuestUsersToTables(false);
            await um.CopyGuestUsersToTables(false);
            // The asserts show guests staged into Students with UserTypes_ID 3. Multiple users go
            // into ImportFromDB with UserTypes_ID 2, the MultiUsers admin system and their group
            // name as activity.
            await um.CopyMultipleUsersToTables(true);

            Assert.Equal(1, Scalar("SELECT COUNT(*) FROM Students WHERE StudieNr = 'u19guest' AND UserTypes_ID = 3 AND FullName = 'Gitte Gæst' AND WorkPhoneNumber = '+4512345678' AND UserDomain = 'guests.example'"));
            // SlutDato holds the end date as day-month-year text, e.g. 30 days from today, not as
            // a date.
            Assert.Equal(DateTime.Today.AddDays(30).ToString("dd-MM-yyyy"), Scalar("SELECT SlutDato FROM Students WHERE StudieNr = 'u19guest'"));
            // u19gone's EndDato has already passed, so it is not staged at all.
            Assert.Equal(0, Scalar("SELECT COUNT(*) FROM Students WHERE StudieNr = 'u19gone'"));
            // The template becomes one activity row in Table_Aktivitet and one in
            // Table_Aktivitet_Web, despite two copies.
            Assert.Equal(1, Scalar("SELECT COUNT(*) FROM Table_Aktivitet WHERE AKTIVITET = 'U19Guests' AND ActivityDomain = 'guests.example'"));
            Assert.Equal(1, Scalar("SELECT COUNT(*) FROM Table_Aktivitet_Web WHERE AKTIVITET = 'U19Guests'"));
            Assert.Equal(1, Scalar("SELECT COUNT(*) FROM ImportFromDB WHERE StudieNr = 'u19multi' AND UserTypes_ID = 2 AND AdminSystems_ID = @p0 AND Aktivitet = 'U19Group'", (int)AdminSystems.MultiUsers));
            Assert.Equal(1, Scalar("SELECT COUNT(*) FROM ImportFromDB_Aktivitet WHERE AKTIVITET = 'U19Group'"));

            // Kept for DisableUsersNumericUpDown (2) days after the end: u19gone (3 days) goes, u19old (1 day) stays.
            await um.DeleteGuestUsersFromDB();
            await um.DeleteMultipleUsersFromDB();
            // A NULL EndDato, as on u19multi, keeps a multiple user, and u19guest's later end
            // keeps the guest.
            Assert.Equal("u19guest", Scalar("SELECT STRING_AGG(UserName, ',') FROM GuestUsers WHERE ConfigurationTable_ID = 1901"));
            Assert.Equal(2, Scalar("SELECT COUNT(*) FROM MultipleUsers WHERE ConfigurationTable_ID = 1901"));
        }

        [Fact]
        public async Task HospitalEmployeesAreStagedAndTheirSystemsAssigned()
        {
            // The GetUsers row links this admin server to template 1902 through
            // ConfigurationTable.GetUsers_ID.
            sql.Execute("INSERT INTO AdminServers (Description, AdminSystems_ID) VALUES ('Sygehus', 0)");
            int adminServer = Convert.ToInt32(Scalar("SELECT MAX(ID) FROM AdminServers"));
            sql.Execute("INSERT INTO GetUsers (AdminServers_ID) VALUES (@p0)", adminServer);
            int getUsers = Convert.ToInt32(Scalar("SELECT MAX(ID) FROM GetUsers"));
            sql.Execute("INSERT INTO ConfigurationTable (Template, Number, FQDNAddUser, GetUsers_ID) VALUES ('U19Hospital', 1902, 'hospital.example', @p0)", getUsers);
            // SLI_ID_Employee becomes the staged StudieNr, and Primary_Template_Employees names
            // the template whose Number, 1902, becomes PrimaryTemplateNumber.
            sql.Execute("INSERT INTO SLI (SLI_ID_Employee, Primary_Template_Employees, CPR, SLI_Employee_Active) VALUES ('E1901', 'U19Hospital', '0101801234', 1)");
            int sli = Convert.ToInt32(Scalar("SELECT MAX(ID) FROM SLI"));
            sql.Execute("INSERT INTO Sygehus_Lokation (CompanyName, Address, City) VALUES ('Sygehus Nord', 'Vej 1', 'By')");
            int location = Convert.ToInt32(Scalar("SELECT MAX(LokationsID) FROM Sygehus_Lokation"));
            // The department belongs to configuration 1902 and to the location, which give the
            // staged row its TemplateNumber and CompanyName.
            sql.Execute("INSERT INTO Sygehus_Afdelinger (AfdelingsNavn, ConfigurationTableID, LokationsID) VALUES ('Akutafdeling', 1902, @p0)", location);
            int department = Convert.ToInt32(Scalar("SELECT MAX(AfdelingsID) FROM Sygehus_Afdelinger"));
            sql.Execute("INSERT INTO Sygehus_Stillingsbetegnelser (StillingsbetegnelseNavn) VALUES ('Sygeplejerske')");
            sql.Execute("INSERT INTO Sygehus_Xref_Stillingsbetegnelser_SLI_Table (SLI_ID, StillingsbetegnelseID) VALUES (@p0, (SELECT MAX(StillingsbetegnelseID) FROM Sygehus_Stillingsbetegnelser))", sli);
            sql.Execute("INSERT INTO Sygehus_Xref_Afdelinger_SLI_Table (SLI_ID, AfdelingsID, AddToDistributionGroup) VALUES (@p0, @p1, 1)", sli, department);
            // The hire date 1 February 2020 is staged as the text "01-02-2020", MobilTelefon
            // becomes MobilePhone and the two names are joined into FullName.
            sql.Execute("INSERT INTO Sygehus_Ekstra_Bruger_Attributer (SLI_ID, AfdelingsID, Fornavne, Efternavn, MobilTelefon, AnsaettelsesDato, AddToSecurityGroup) VALUES (@p0, @p1, 'Sara', 'Sygeplejerske', '22334455', @p2, 1)", sli, department, new DateTime(2020, 2, 1));
            sql.Execute("INSERT INTO Sygehus_SystemType (SystemTypeName) VALUES ('Cosmic')");
            int systemType = Convert.ToInt32(Scalar("SELECT MAX(SystemTypeID) FROM Sygehus_SystemType"));
            sql.Execute("INSERT INTO Business_PatientTransport (SystemTypeID) VALUES (@p0)", systemType);
            // The angle brackets in the name let the HTML encoding in GetSystemsForUser be
            // checked.
            sql.Execute("INSERT INTO Sygehus_Systemer (SystemTypeID, SystemNavn, Automatic, DaysToKeepAlive) VALUES (@p0, 'Cosmic <Akut>', 1, 30)", systemType);
            sql.Execute("INSERT INTO Sygehus_Xref_Systemer_SLI_Table (SLI_ID, SystemerID) VALUES (@p0, (SELECT MAX(SystemerID) FROM Sygehus_Systemer))", sli);
            // An employee who left 100 days ago: past the system's 30 days, so not given the system.
            sql.Execute("INSERT INTO SLI (SLI_ID_Employee, SLI_Employee_Active) VALUES ('E1902', 1)");
            // "@p0 + 1" assumes this employee's SLI row took the identity value right after
            // E1901's.
            sql.Execute("INSERT INTO Sygehus_Ekstra_Bruger_Attributer (SLI_ID, FratraedelsesDato) VALUES (@p0 + 1, @p1)", sli, DateTime.Today.AddDays(-100));
            sql.Execute("INSERT INTO Sygehus_Xref_Systemer_SLI_Table (SLI_ID, SystemerID) VALUES (@p0 + 1, (SELECT MAX(SystemerID) FROM Sygehus_Systemer))", sli);
            var um = await StartAsync();

            // Stages only E1901 into ImportFromDB, then updates the Cosmic assignments, setting
            // Oprettet on E1901's system link while the departed employee's stays false.
            await um.Business_Populate_Table(true, "E1901");
            await um.Business_UpdateSystemAssignments("Cosmic");

            // The user's own department: the user's group settings, not the department's.
            Assert.Equal(1, Scalar("SELECT COUNT(*) FROM ImportFromDB WHERE StudieNr = 'E1901' AND Fornavne = 'Sara' AND FullName = 'Sara Sygeplejerske' AND AfdelingsNavn = 'Akutafdeling' AND Employee_Description = 'Sygeplejerske' AND StartDato = '01-02-2020' AND MobilePhone = '22334455' AND CompanyName = 'Sygehus Nord' AND AddToSecurityGroup = 1 AND AddToDistributionGroup = 0 AND TemplateNumber = 1902 AND PrimaryTemplateNumber = 1902 AND UserDomain = 'hospital.example' AND SLI_ID = @p0", sli));
            Assert.Equal(true, Scalar("SELECT Oprettet FROM Sygehus_Xref_Systemer_SLI_Table WHERE SLI_ID = @p0", sli));
            Assert.Equal(false, Scalar("SELECT Oprettet FROM Sygehus_Xref_Systemer_SLI_Table WHERE SLI_ID = @p0 + 1", sli));
            // Each system comes back HTML-encoded and followed by "<br>".
            Assert.Equal("Cosmic &lt;Akut&gt;<br>", await um.GetSystemsForUser(sli));
        }

        [Fact]
        public async Task ExportRowsTakeTheUsersAdminSystemAndCustomSqlRuns()
        {
            sql.Execute("INSERT INTO ConfigurationTable (Template, Number, UNICAccountSettings_ID) VALUES ('U19Export', 1903, 1)");
            sql.Execute("INSERT INTO Students (StudieNr, TemplateNumber, AdminSystems_ID, UserType) VALUES ('u19export', 1903, @p0, 'Elev')", (int)AdminSystems.Lectio);
            // This row has no AdminSystems_ID. Afterwards it carries Lectio and the UserType
            // "Elev", both taken from the Students row with the same user name, and it keeps its
            // phone number.
            sql.Execute("INSERT INTO ExportUserInfoToAdminSystems (UserName, PhoneNumber) VALUES ('u19export', '11223344')");
            // No Students row exists for u19nobody, and after the populate and cleanup calls its
            // row is gone.
            sql.Execute("INSERT INTO ExportUserInfoToAdminSystems (UserName, AdminSystems_ID) VALUES ('u19nobody', @p0)", (int)AdminSystems.Lectio);
            // Of the two GetStudents commands, only the one with RunAfterAddonFile 0 leaves its
            // text, "custom", in Remarks after the run with false.
            sql.Execute("INSERT INTO CustomSQLCommands (ProgramName, Description, SQLCommand, RunAfterAddonFile, Priority) VALUES ('GetStudents', 'Remark', 'Update Students Set Remarks = ''custom'' Where StudieNr = ''u19export''', 0, 1)");
            sql.Execute("INSERT INTO CustomSQLCommands (ProgramName, Description, SQLCommand, RunAfterAddonFile) VALUES ('GetStudents', 'After', 'Update Students Set Remarks = ''after'' Where StudieNr = ''u19export''', 1)");
            var um = await StartAsync();

            await um.Populate_ExportUserInfoToAdminSystems();
            await um.CleanUp_ExportUserInfoToAdminSystems();
            await um.RunCustomSQLCommands(UMSPrograms.GetStudents, false);

            // STRING_AGG returning a single "11223344|Elev" means exactly one Lectio row for
            // u19export, with both values set.
            Assert.Equal("11223344|Elev", Scalar("SELECT STRING_AGG(PhoneNumber + '|' + UserType, ',') FROM ExportUserInfoToAdminSystems WHERE UserName = 'u19export' AND AdminSystems_ID = @p0", (int)AdminSystems.Lectio));
            // Neither the orphan row nor a u19export row still lacking an admin system may remain.
            Assert.Equal(0, Scalar("SELECT COUNT(*) FROM ExportUserInfoToAdminSystems WHERE UserName IN ('u19nobody') OR (UserName = 'u19export' AND AdminSystems_ID IS NULL)"));
            Assert.Equal("custom", Scalar("SELECT Remarks FROM Students WHERE StudieNr = 'u19export'"));
        }

        [Fact]
        public async Task WriteBulkRenamesCleansAndBulkCopiesTheAdminSystemsRows()
        {
            // The column names match ImportFromDB's, and the extra dictionary supplies the other
            // columns as strings.
            var data = new DataSet();
            var table = data.Tables.Add();
            table.Columns.Add("StudieNr");
            table.Columns.Add("Fornavne");
            table.Columns.Add("Efternavn");
            table.Columns.Add("CPR");
            table.Columns.Add("UMS_IDFromAdministrativeSystem");
            // The whole name in both fields is split: the last word, Hansen, becomes the surname
            // and "Anna Marie" the given names.
            table.Rows.Add("u19bulk", "Anna Marie Hansen", "Anna Marie Hansen", "0101901234", "77");
            // A one-word name stays the given name with an empty surname, and the null CPR leaves
            // both CPR and SSNSerial NULL.
            table.Rows.Add("u19bulk2", "Bo", "Bo", null, "78");
            // IncreaseIDWith 5 prefixes each UMS_IDFromAdministrativeSystem with "5_", so 77 is
            // stored as "5_77" and 78 as "5_78".
            var extra = new Dictionary<string, string>
            {
                ["Template"] = "U19Bulk", ["PrimaryTemplate"] = "U19Bulk", ["Action"] = "Add", ["AdminSystem"] = "Aladdin", ["UserType"] = "Elev", ["RecordType"] = "Student",
                ["GetUsers_ID"] = "1", ["AdminServers_ID"] = "1", ["UserTypes_ID"] = "1", ["AdminSystems_ID"] = "6", ["TemplateNumber"] = "1904", ["PrimaryTemplateNumber"] = "1904",
                ["UserDomain"] = "school.example", ["IncreaseIDWith"] = "5"
            };
            var um = await StartAsync();

            await um.WriteBulkAsync(data, "ImportFromDB", UMSPrograms.UserManagement, AdminSystems.Aladdin, extra);

            // SSNSerial is the last four digits of CPR: 0101901234 gives 1234.
            Assert.Equal("Anna Marie|Hansen|1234|5_77|U19Bulk|1904", Scalar("SELECT Fornavne + '|' + Efternavn + '|' + SSNSerial + '|' + UMS_IDFromAdministrativeSystem + '|' + Template + '|' + CAST(TemplateNumber AS nvarchar(10)) FROM ImportFromDB WHERE StudieNr = 'u19bulk'"));
            Assert.Equal("Bo||5_78", Scalar("SELECT Fornavne + '|' + Efternavn + '|' + UMS_IDFromAdministrativeSystem FROM ImportFromDB WHERE StudieNr = 'u19bulk2' AND CPR IS NULL AND SSNSerial IS NULL"));
        }

        /// <summary>
        /// Written from concurrently run instances, hence a ConcurrentBag. The test clears it
        /// before each runner call and sorts it before comparing, because a bag keeps no order.
        /// </summary>
        public static readonly ConcurrentBag<string> Runs = new();

        /// <summary>
        /// RunInstances gets this type and builds one per ini file with that IniFile. Task.Yield
        /// makes Run finish later, so the records are there only if the runner awaits every run.
        /// </summary>
        public class ProgramInstance(IniFile iniFile)
        {
            public async Task Run()
            {
                await Task.Yield();
                Runs.Add(iniFile.Name + "=" + iniFile.FileName);
            }
        }

        /// <summary>
        /// The same for RunInstanceService, which also passes the logger object and a cancellation
        /// token. The record shows the logger, keepServiceRunning and whether the token can be
        /// cancelled.
        /// </summary>
        public class ServiceInstance(IniFile iniFile, object logger)
        {
            public async Task Run(bool keepServiceRunning, CancellationToken stoppingToken)
            {
                await Task.Yield();
                Runs.Add($"{iniFile.Name} {logger} {keepServiceRunning} {stoppingToken.CanBeCanceled}");
            }
        }

        [Fact]
        public async Task EachIniFileRunsItsOwnInstance()
        {
            var um = await StartAsync();
            // A fresh temp directory keeps the written ini files away from other runs, and the
            // finally block removes it with everything in it.
            um.Path = Path.Combine(Path.GetTempPath(), "u19-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(um.Path);
            try
            {
                var settings = new IniFilesSetting();
                settings.IniFiles.Add(new IniFile { Name = "A", FileName = "a.ini" });
                settings.IniFiles.Add(new IniFile { Name = "B", FileName = "b.ini", Description = "Second school" });
                // An entry with an empty Name is not read back by GetIniFiles and gets no instance
                // run.
                settings.IniFiles.Add(new IniFile { Name = "", FileName = "unnamed.ini" });
                settings.Concurrency.Add(new Concurrency { ProgramName = "Programs", MaxConcurrency = 1 });
                settings.Concurrency.Add(new Concurrency { ProgramName = "Services", MaxConcurrency = 2 });
                await um.WriteIniFiles(settings);

                var read = await um.GetIniFiles();
                Assert.Equal(["A", "B"], read.IniFiles.Select(x => x.Name));
                Assert.Equal([1, 2], read.Concurrency.Select(x => x.MaxConcurrency));

                Runs.Clear();
                // Only which instances run is checked here, not the MaxConcurrency values written
                // above.
                await um.RunInstances(typeof(ProgramInstance), false);
                Assert.Equal(["A=a.ini", "B=b.ini"], Runs.OrderBy(x => x));

                // A service instance with a description stops after its run; one without keeps running.
                Runs.Clear();
                using var stop = new CancellationTokenSource();
                // "log" reaches each instance as its logger. The token comes from a live source,
                // so CanBeCanceled is True in both records.
                await um.RunInstanceService(typeof(ServiceInstance), "log", stop.Token);
                Assert.Equal(["A log True True", "B log False True"], Runs.OrderBy(x => x));
            }
            finally
            {
                Directory.Delete(um.Path, true);
            }
        }
    }
}
