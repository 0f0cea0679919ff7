/*
 * Reads and writes user-provisioning data in SQL Server for a partial class. It builds a directory
 * attribute value for a user from configured Students columns, and checks whether a template
 * configures an attribute. It also copies employee rows from the SLI tables into ImportFromDB or
 * Students, marks automatic system assignments, lists a user's systems as HTML-ready text, and
 * sends mail through a domain's configured mail account. GetADAttributeFromDB,
 * Business_Populate_Table and SendMailProfessional open and dispose their own connection through
 * Connect2SQLServerNoErrorHandlingAsync. The other database methods run on the shared
 * SQLDBConnection field, which must already be open when they are called.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Diagnostics;
using Microsoft.Data.SqlClient;
using System.Net.Mail;
using System.DirectoryServices;
using System.Security.Cryptography.X509Certificates;
using System.Management;
using System.IO.Compression;
using System.ServiceModel;
using System.Diagnostics.Eventing.Reader;
using System.ComponentModel.Design;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using X509CertificateCollection = System.Security.Cryptography.X509Certificates.X509Certificate2Collection;
using Microsoft.Graph;
using UMS.Common;
using System.Collections.Concurrent;

namespace UserManagement
{
    public partial class UserManagement
    {
        public string Path;
        public string PathToIniFile;
        /// <summary>
        /// Written to by SendMailProfessional, for a warning when no mail account is found and for
        /// an error before a failed send is rethrown, so it must be set before that method runs.
        /// </summary>
        public EventLog objEventLog;
        /// <summary>
        /// Shared connection used by CheckIfADAttributeIsUsedOnTemplate,
        /// Business_UpdateSystemAssignments and GetSystemsForUser, which neither open nor close it.
        /// </summary>
        public SqlConnection SQLDBConnection;

        /// <summary>
        /// Static, so one semaphore is shared by every instance of the class; with an initial count
        /// of 1, at most one caller can hold it at a time.
        /// </summary>
        private static SemaphoreSlim RunIniFilesAsyncLock = new SemaphoreSlim(1);

        /// <summary>
        /// Returns the first configured mapping for ADAttribute whose type is string or integer,
        /// with its value built as PreDBField + Students value + PostDBField and cut to the
        /// configured length. It tries the user's primary-template record first, then any record of
        /// the user. An empty AD_Attribute comes back when nothing usable is found.
        /// </summary>
        public async Task<AD_Attribute> GetADAttributeFromDB(string UserName, string ADAttribute, string ADType)
        {
            // Declared outside the loop so the switch below can hand its reader to the shared
            // Close call after it.
            var StudentsTable = (SqlDataReader)null;
            // Stays true unless the fallback query runs; it chooses which "first found occurrence"
            // query is used.
            bool UsePrimaryTemplate = true;
            AD_Attribute LocalGetADAttributeFromDB = new AD_Attribute();
            using (var LocalSQLDBConnection = await Connect2SQLServerNoErrorHandlingAsync(""))
            {
                // The last condition limits rows to the user's record on its primary template; its
                // text must stay identical to the string removed by the fallback Replace below.
                string SQLStr = @"
Select Distinct
ConfigurationTable.Template, ADAttributes_HowToUpdate_ConfigurationTable.PreDBField, ADAttributes_HowToUpdate_ConfigurationTable.DBField, ADAttributes_HowToUpdate_ConfigurationTable.PostDBField
, ADAttributes_HowToUpdate_ConfigurationTable.Append
, ADAttributes.ADAttributeName, Convert(int, ADAttributes.ADAttributeLength) As ADAttributeLength, ADAttributeTypes.ADAttributeTypeName, HowToUpdate.HowToUpdateName
From ADAttributes_HowToUpdate_ConfigurationTable
Join HowToUpdate On (ADAttributes_HowToUpdate_ConfigurationTable.HowToUpdate_ID = HowToUpdate.HowToUpdate_ID)
Join ADAttributes On (ADAttributes_HowToUpdate_ConfigurationTable.ADAttribute_ID = ADAttributes.ADAttribute_ID)
Join ADAttributeTypes On (ADAttributes.ADAttributeType_ID = ADAttributeTypes.ADAttributeType_ID)
Join ADAttributesConfigurationTable On (ADAttributesConfigurationTable.ID = ADAttributes_HowToUpdate_ConfigurationTable.ADAttributes_ID)
Join ConfigurationTable On (ConfigurationTable.ADAttributes_ID = ADAttributesConfigurationTable.ID)
Join Students On (Students.PrimaryTemplateNumber = ConfigurationTable.Number)
Where
(StudieNr = @UserName)
And (ADAttributeName  = @ADAttribute)
And (Students.TemplateNumber = Students.PrimaryTemplateNumber)
";
                // Matched case-insensitively; any other ADType adds no filter, so rows flagged for
                // users or for groups both match. A null ADType throws on ToLower.
                switch (ADType.ToLower())
                {
                    case "user":
                        SQLStr = SQLStr + @"And (ADAttributes_HowToUpdate_ConfigurationTable.UpdateUserADAttribute = 1)
";
                        break;
                    case "group":
                        SQLStr = SQLStr + @"And (ADAttributes_HowToUpdate_ConfigurationTable.UpdateGroupADAttribute = 1)
";
                        break;
                }
                SqlCommand SQLCmd = new SqlCommand(SQLStr, LocalSQLDBConnection) { CommandTimeout = CommandTimeOut };
                // A null user name or attribute is sent as an empty string, which simply matches
                // no rows.
                SQLCmd.Parameters.AddWithValue("@UserName", UserName ?? "");
                SQLCmd.Parameters.AddWithValue("@ADAttribute", ADAttribute ?? "");
                var myReader = await SQLCmd.ExecuteReaderAsync();
                // No primary-template row: the query is rerun without that restriction so any of
                // the user's records can supply the configuration.
                if (!myReader.HasRows)
                {
                    // If a user does not exist on the primary template try to get AD attribute from any user record
                    myReader.Close();
                    // Removal works only by exact text match; if the condition text above changes,
                    // the fallback silently reruns the same query.
                    SQLStr = SQLStr.Replace("And (Students.TemplateNumber = Students.PrimaryTemplateNumber)", "");
                    SQLCmd = new SqlCommand(SQLStr, LocalSQLDBConnection) { CommandTimeout = CommandTimeOut };
                    SQLCmd.Parameters.AddWithValue("@UserName", UserName ?? "");
                    SQLCmd.Parameters.AddWithValue("@ADAttribute", ADAttribute ?? "");
                    myReader = await SQLCmd.ExecuteReaderAsync();
                    UsePrimaryTemplate = false;
                }
                // Every path through the body either continues or returns, so only the first row
                // with a string or integer type is ever turned into a result.
                while (myReader.Read())
                {
                    string DBFieldValue = "";
                    // A DBField of "<not used>" skips the Students lookup, so the value is just
                    // PreDBField followed by PostDBField.
                    if (!myReader["DBField"].ToString().Equals("<not used>", StringComparison.OrdinalIgnoreCase))
                    {
                        switch (myReader["HowToUpdateName"].ToString().ToLower())
                        {
                            // Distinct values ordered ascending, so the first row read is the
                            // smallest value; for example stored values "B" and "A" give "A".
                            case "first found occurrence":
                                if (UsePrimaryTemplate)
                                {
                                    // Column names cannot be bound as SQL parameters, so the
                                    // configured DBField is placed in the text and only @UserName
                                    // is a parameter. This query compares the Template columns,
                                    // while the outer query compares the TemplateNumber columns.
                                    SQLStr = $"Select Distinct {myReader["DBField"]} From Students Where (StudieNr = @UserName) And ({myReader["DBField"]} Is Not Null) And (Students.Template = Students.PrimaryTemplate) Order by {myReader["DBField"]}";
                                }
                                else
                                {
                                    SQLStr = $"Select Distinct {myReader["DBField"]} From Students Where (StudieNr = @UserName) And ({myReader["DBField"]} Is Not Null) Order by {myReader["DBField"]}";
                                }
                                SQLCmd = new SqlCommand(SQLStr, LocalSQLDBConnection) { CommandTimeout = CommandTimeOut };
                                SQLCmd.Parameters.AddWithValue("@UserName", UserName ?? "");
                                StudentsTable = await SQLCmd.ExecuteReaderAsync();
                                if (StudentsTable.HasRows)
                                {
                                    StudentsTable.Read();
                                    DBFieldValue = StudentsTable[myReader["DBField"].ToString()].ToString();
                                }
                                break;
                            // Concatenation ignores UsePrimaryTemplate and has no ordering, so all
                            // of the user's records contribute in whatever order the server
                            // returns.
                            case "concatenate all occurrences":
                                SQLStr = $"Select Distinct {myReader["DBField"]} From Students Where (StudieNr = @UserName) And ({myReader["DBField"]} Is Not Null)";
                                SQLCmd = new SqlCommand(SQLStr, LocalSQLDBConnection) { CommandTimeout = CommandTimeOut };
                                SQLCmd.Parameters.AddWithValue("@UserName", UserName ?? "");
                                StudentsTable = await SQLCmd.ExecuteReaderAsync();
                                while (StudentsTable.Read())
                                {
                                    // Each value gets a leading separator; values "A" and "B"
                                    // build ";A;B".
                                    DBFieldValue = DBFieldValue + ";" + StudentsTable[myReader["DBField"].ToString()].ToString();
                                }
                                // Drops the leading ";" so ";A;B" becomes "A;B"; an empty result
                                // stays empty.
                                if (DBFieldValue.Length > 0) DBFieldValue = DBFieldValue.Substring(1);
                                break;
                        }
                        // Null-conditional because StudentsTable is still null if the first row's
                        // HowToUpdateName matches neither case.
                        StudentsTable?.Close();
                    }
                    // Rows of any other attribute type are skipped and the loop moves to the next
                    // configuration row.
                    switch (myReader["ADAttributeTypeName"].ToString().ToLower())
                    {
                        case "string":
                        case "integer":
                            DBFieldValue = myReader["PreDBField"].ToString() + DBFieldValue + myReader["PostDBField"].ToString();
                            // A length of 0 means no limit. Otherwise the value is cut to that
                            // many characters, e.g. length 5 turns "PreValue" into "PreVa".
                            // Shorter values are kept whole.
                            if ((int)myReader["ADAttributeLength"] != 0)
                            {
                                DBFieldValue = DBFieldValue.Substring(0, ((int)myReader["ADAttributeLength"] <= DBFieldValue.Length) ? (int)myReader["ADAttributeLength"] : DBFieldValue.Length);
                            }
                            break;
                        default:
                            continue;
                    }
                    // A blank value leaves the result empty but still ends the search below.
                    // Append is cast directly to bool, so the column must hold a non-null bit.
                    if (!string.IsNullOrWhiteSpace(DBFieldValue)) LocalGetADAttributeFromDB = new AD_Attribute { Name = myReader["ADAttributeName"].ToString(), Value = DBFieldValue, DBField = myReader["DBField"].ToString(), Append = (bool)myReader["Append"] };
                    myReader.Close();
                    return LocalGetADAttributeFromDB;
                }
                myReader.Close();
            }
            return LocalGetADAttributeFromDB;
        }


        /// <summary>
        /// SQL fragment that yields the activity setting or 0; it refers to
        /// ConfigurationTable.ActivitySettings_ID, so it only works inside a query where
        /// ConfigurationTable is in scope.
        /// </summary>
        public const string ActivitiesCreateBeforeStartStr = "IsNull((Select ActivitiesCreateBeforeStart From ActivitySettings Where (ConfigurationTable.ActivitySettings_ID = ActivitySettings.ID)), 0)";
        public const string ActivitiesKeepAliveAfterEndStr = "IsNull((Select ActivitiesKeepAliveAfterEnd From ActivitySettings Where (ConfigurationTable.ActivitySettings_ID = ActivitySettings.ID)), 0)";
        /// <summary>
        /// True when at least one configuration row for the template maps ADAttribute, with the
        /// same user or group filter as GetADAttributeFromDB; the query stops at the first match
        /// through Top 1.
        /// </summary>
        public async Task<bool> CheckIfADAttributeIsUsedOnTemplate(string Template, string ADAttribute, string ADType)
        {
            bool Result = false;
            string SQLStr = @"
Select Top 1 ConfigurationTable.Number
From ADAttributes_HowToUpdate_ConfigurationTable
Join HowToUpdate On (ADAttributes_HowToUpdate_ConfigurationTable.HowToUpdate_ID = HowToUpdate.HowToUpdate_ID)
Join ADAttributes On (ADAttributes_HowToUpdate_ConfigurationTable.ADAttribute_ID = ADAttributes.ADAttribute_ID)
Join ADAttributeTypes On (ADAttributes.ADAttributeType_ID = ADAttributeTypes.ADAttributeType_ID)
Join ADAttributesConfigurationTable On (ADAttributesConfigurationTable.ID = ADAttributes_HowToUpdate_ConfigurationTable.ADAttributes_ID)
Join ConfigurationTable On (ConfigurationTable.ADAttributes_ID = ADAttributesConfigurationTable.ID)
Where
(ConfigurationTable.Template = @Template)
And (ADAttributeName  = @ADAttribute)
";
            switch (ADType.ToLower())
            {
                case "user":
                    SQLStr = SQLStr + @"And (ADAttributes_HowToUpdate_ConfigurationTable.UpdateUserADAttribute = 1)
";
                    break;
                case "group":
                    SQLStr = SQLStr + @"And (ADAttributes_HowToUpdate_ConfigurationTable.UpdateGroupADAttribute = 1)
";
                    break;
            }
            SqlCommand SQLCmd = new SqlCommand(SQLStr, SQLDBConnection) { CommandTimeout = CommandTimeOut };
            SQLCmd.Parameters.AddWithValue("@Template", Template ?? "");
            SQLCmd.Parameters.AddWithValue("@ADAttribute", ADAttribute ?? "");
            var myReader = await SQLCmd.ExecuteReaderAsync();
            if (myReader.HasRows)
            {
                Result = true;
            }
            myReader.Close();
            return Result;
        }

        /// <summary>
        /// Copies eligible employees from SLI and its related tables into ImportFromDB, or into
        /// Students when CopyToImportFromDB is false. Each row gets Action 'Del', dates formatted
        /// as dd-MM-yyyy and fixed AdminSystem, UserType and RecordType values. With a UserName,
        /// the user's existing rows are deleted first and only that employee is copied.
        /// </summary>
        public async Task Business_Populate_Table(bool CopyToImportFromDB, string UserName = "")
        {
            string SQLStr = "";
            // The table name is spliced into the SQL text, and it only ever takes one of these two
            // fixed values.
            string TableName = "ImportFromDB";
            if (!CopyToImportFromDB)
            {
                TableName = "Students";
            }

            // Disposed in finally, so the connection is released even when the batch throws.
            var LocalSQLDBConnection = await Connect2SQLServerNoErrorHandlingAsync("");
            try
            {
                // The Insert column list and the Select list pair up by position, so a new field
                // needs an entry at the same place in both. The group flags come from
                // Sygehus_Ekstra_Bruger_Attributer when its AfdelingsID matches the xref
                // department, otherwise from the xref row.
                SQLStr = SQLStr + @"
Insert Into " + TableName + @" (Template, PrimaryTemplate
, GetUsers_ID, AdminServers_ID, AdminSystems_ID, TemplateNumber, PrimaryTemplateNumber
, Action, StudieNr, Fornavne, Efternavn, CPR, AfdelingsNavn, AfgangsDato, StartDato, SlutDato, Employee_Description, PhoneNumber, MobilePhone, InternalPhone 
, AdminSystem, UserType, RecordType, UserTypes_ID, IDFromAdministrativeSystem, EnableMail, AddToDistributionGroup, AddToSecurityGroup 
, SecondaryDepartmentCode, CompanyName, Adresse, PostNummer, City, LocationPhoneNumber, SMSPasscode
, PreferedName, UserDomain, FullName, UMS_IDFromAdministrativeSystem

, SLI_ID, Manager 
) 
        
Select Distinct Template, SLI.Primary_Template_Employees
, GetUsers.ID As GetUsers_ID, AdminServers.ID As AdminServers_ID, AdminServers.AdminSystems_ID As AdminSystems_ID, ConfigurationTable.Number As TemplateNumber, (Select Number From ConfigurationTable Where (Template = SLI.Primary_Template_Employees)) As PrimaryTemplateNumber
, Action = 'Del', SLI.SLI_ID_Employee, Fornavne, Efternavn, SLI.CPR, AfdelingsNavn
, Format(FratraedelsesDato, 'dd-MM-yyyy') As AfgangsDato
, Format(AnsaettelsesDato, 'dd-MM-yyyy') As StartDato
, Format(FratraedelsesDato, 'dd-MM-yyyy') As SlutDato
, StillingsbetegnelseNavn, EksternTelefon, MobilTelefon, InternTelefon 
, AdminSystem = 'Sygehus', UserType = 'Sygehus-Employee', RecordType = 'Employee', UserTypes_ID = 0, SLI.SLI_ID_Employee As IDFromAdministrativeSystem, EnableMail 

, Case When Sygehus_Xref_Afdelinger_SLI_Table.AfdelingsID = Sygehus_Ekstra_Bruger_Attributer.AfdelingsID Then Sygehus_Ekstra_Bruger_Attributer.AddToDistributionGroup Else Sygehus_Xref_Afdelinger_SLI_Table.AddToDistributionGroup End As AddToDistributionGroup 

, Case When Sygehus_Xref_Afdelinger_SLI_Table.AfdelingsID = Sygehus_Ekstra_Bruger_Attributer.AfdelingsID Then Sygehus_Ekstra_Bruger_Attributer.AddToSecurityGroup Else Sygehus_Xref_Afdelinger_SLI_Table.AddToSecurityGroup End As AddToSecurityGroup 

, Business_OverallDepartments.Name, CompanyName, Address, PostalCode, City, PhoneNumber As LocationPhoneNumber, SMSPasscode

, Sygehus_Ekstra_Bruger_Attributer.PreferredName, ConfigurationTable.FQDNAddUser, Fornavne + ' ' + Efternavn As Fullname 
, SLI.CPR As UMS_IDFromAdministrativeSystem
, SLI.ID As SLI_ID
, SLI_Manager.SLI_ID_Employee As Manager

From SLI
Join Sygehus_Ekstra_Bruger_Attributer On (SLI.ID = Sygehus_Ekstra_Bruger_Attributer.SLI_ID)
Join Sygehus_Xref_Afdelinger_SLI_Table On (SLI.ID = Sygehus_Xref_Afdelinger_SLI_Table.SLI_ID)
Join Sygehus_Xref_Stillingsbetegnelser_SLI_Table On (SLI.ID = Sygehus_Xref_Stillingsbetegnelser_SLI_Table.SLI_ID)
Join Sygehus_Stillingsbetegnelser On (Sygehus_Xref_Stillingsbetegnelser_SLI_Table.StillingsbetegnelseID = Sygehus_Stillingsbetegnelser.StillingsbetegnelseID)
Join Sygehus_Afdelinger On (Sygehus_Xref_Afdelinger_SLI_Table.AfdelingsID = Sygehus_Afdelinger.AfdelingsID)
Join ConfigurationTable On (ConfigurationTable.Number = Sygehus_Afdelinger.ConfigurationTableID)
Join GetUsers On GetUsers.ID = ConfigurationTable.GetUsers_ID
Join AdminServers On AdminServers.ID = GetUsers.AdminServers_ID
Join Sygehus_Lokation On (Sygehus_Lokation.LokationsID = Sygehus_Afdelinger.LokationsID)
Left Join Business_OverallDepartments On (Sygehus_Afdelinger.OverallDepartmentsID = Business_OverallDepartments.ID) 
Left Join SLI As SLI_Manager On Sygehus_Ekstra_Bruger_Attributer.Manager_SLI_ID = SLI_Manager.ID

Where 
(Sygehus_Ekstra_Bruger_Attributer.AfdelingsID Is Not Null)
And (IsNull(SLI.SLI_ID_Employee, '') <> '')
And (IsNull(SLI.Primary_Template_Employees, '') <> '')
";
                // Wraps the insert in a Delete of the user's rows and appends one more condition.
                // This relies on the statement ending inside its Where clause. Without a user name
                // nothing is deleted first, so rows already in the table stay alongside the new
                // ones.
                if (!string.IsNullOrWhiteSpace(UserName)) SQLStr = $@"
Delete {TableName} Where (StudieNr = @UserName)

{SQLStr}
And (SLI.SLI_ID_Employee = @UserName)
";

                SqlCommand SQLCmd = new SqlCommand(SQLStr, LocalSQLDBConnection) { CommandTimeout = CommandTimeOut };
                // Bound even when the text has no @UserName, which is harmless for SQL Server.
                SQLCmd.Parameters.AddWithValue("@UserName", UserName ?? "");
                await SQLCmd.ExecuteNonQueryAsync();
            }
            finally
            {
                if (LocalSQLDBConnection != null) LocalSQLDBConnection.Dispose();
            }
        }

        /// <summary>
        /// For each automatic system of the given type, it marks eligible employee assignments as
        /// created and clears the removal flag on assignments that were never created. Results are
        /// written only to the database.
        /// </summary>
        public async Task Business_UpdateSystemAssignments(string SystemTypeName)
        {
            string SQLStr = "";

            await Write2LogFileAsync("(Business_UpdateSystemAssignments) System type = " + SystemTypeName, "", false);
            // Matched case-sensitively. Any other name leaves the command text empty, and
            // SqlCommand rejects empty command text when it is executed.
            switch (SystemTypeName)
            {
                case "Patientbefordring":
                case "Cosmic":
                    SQLStr = "Select Sygehus_Systemer.SystemerID From Sygehus_Systemer, Sygehus_SystemType, Business_PatientTransport Where (Sygehus_Systemer.SystemTypeID = Sygehus_SystemType.SystemTypeID) And (Sygehus_SystemType.SystemTypeID = Business_PatientTransport.SystemTypeID) And (SystemTypeName = @SystemTypeName) And (Sygehus_Systemer.Automatic = 'True')";
                    break;
                case "AD Groups":
                    SQLStr = "Select Sygehus_Systemer.SystemerID From Sygehus_Systemer, Sygehus_SystemType, Business_Systems_ADGroups Where (Sygehus_Systemer.SystemTypeID = Sygehus_SystemType.SystemTypeID) And (Sygehus_SystemType.SystemTypeID = Business_Systems_ADGroups.SystemTypeID) And (SystemTypeName = @SystemTypeName) And (Sygehus_Systemer.Automatic = 'True')";
                    break;
            }
            SqlCommand SQLCmd = new SqlCommand(SQLStr, SQLDBConnection) { CommandTimeout = CommandTimeOut };
            SQLCmd.Parameters.AddWithValue("@SystemTypeName", SystemTypeName ?? "");
            var myReader = await SQLCmd.ExecuteReaderAsync();
            while (myReader.Read())
            {
                // Direct int cast, so SystemerID must be a non-null int column; an ID of 0 is
                // skipped.
                int SystemerID = (int)myReader["SystemerID"];
                if (SystemerID != 0)
                {
                    // Selects active employees whose assignment is active, not created and not
                    // marked for removal, and whose leaving date is missing or within
                    // DaysToKeepAlive days of now. A missing date counts as 100 days ahead. For
                    // example, with 30 days to keep alive, a leaving date 10 days ago still
                    // qualifies. SystemerID is an int, so only digits enter the text.
                    SQLStr = $@"
Update Sygehus_Xref_Systemer_SLI_Table Set Nedlaeg = 'False', Oprettet = 'True' 
From Sygehus_Xref_Systemer_SLI_Table
Join Sygehus_Systemer On (Sygehus_Xref_Systemer_SLI_Table.SystemerID = Sygehus_Systemer.SystemerID) 
Join Sygehus_Ekstra_Bruger_Attributer On (Sygehus_Xref_Systemer_SLI_Table.SLI_ID = Sygehus_Ekstra_Bruger_Attributer.SLI_ID)
Where
(Sygehus_Xref_Systemer_SLI_Table.SLI_ID In (Select Distinct ID From SLI Where (SLI_Employee_Active = '1')))
And (Oprettet = 'False')
And (IsNull(Sygehus_Ekstra_Bruger_Attributer.FratraedelsesDato, GetDate() + 100) >= GetDate() - Sygehus_Systemer.DaysToKeepAlive) 
And (Aktiv = 'True')
And (Nedlaeg = 'False')
And (Sygehus_Xref_Systemer_SLI_Table.SystemerID = {SystemerID}) 
";
                    SQLCmd = new SqlCommand(SQLStr, SQLDBConnection) { CommandTimeout = CommandTimeOut };
                    await SQLCmd.ExecuteNonQueryAsync();

                    // Runs after the first update, and the first update needs Nedlaeg = 'False',
                    // so rows cleared here are only marked created on a later run.
                    SQLStr = $@"
Update Sygehus_Xref_Systemer_SLI_Table Set Nedlaeg = 'False'
From Sygehus_Xref_Systemer_SLI_Table
Join Sygehus_Systemer On (Sygehus_Xref_Systemer_SLI_Table.SystemerID = Sygehus_Systemer.SystemerID) 
Join Sygehus_Ekstra_Bruger_Attributer On (Sygehus_Xref_Systemer_SLI_Table.SLI_ID = Sygehus_Ekstra_Bruger_Attributer.SLI_ID) 
Where
(Oprettet = 'False')
And (Nedlaeg = 'True')
And (Sygehus_Xref_Systemer_SLI_Table.SystemerID = {SystemerID})
";
                    SQLCmd = new SqlCommand(SQLStr, SQLDBConnection) { CommandTimeout = CommandTimeOut };
                    await SQLCmd.ExecuteNonQueryAsync();
                }
            }
            myReader.Close();
        }

        /// <summary>
        /// Returns the names of the user's active systems sorted by name, each followed by
        /// "&lt;br&gt;" with "&lt;" and "&gt;" escaped, e.g. "A&lt;B" becomes
        /// "A&amp;lt;B&lt;br&gt;". With no rows it returns an empty string.
        /// </summary>
        public async Task<string> GetSystemsForUser(int SLI_ID)
        {
            string Systems = "";
            string SQLStr;

            if (IsNumeric(SLI_ID.ToString()))
            {
                SQLStr = @"Select * From Sygehus_Xref_Systemer_SLI_Table, Sygehus_Systemer Where (Sygehus_Xref_Systemer_SLI_Table.SystemerID = Sygehus_Systemer.SystemerID) And (SLI_ID = '" + SLI_ID.ToString() + "') And (Sygehus_Xref_Systemer_SLI_Table.Aktiv = 'True') Order By Sygehus_Systemer.SystemNavn";
            }
            else
            {
                SQLStr = @"Select * From Sygehus_Xref_Systemer_SLI_Table, Sygehus_Systemer, SLI Where (Sygehus_Xref_Systemer_SLI_Table.SLI_ID = SLI.ID) And (Sygehus_Xref_Systemer_SLI_Table.SystemerID = Sygehus_Systemer.SystemerID) And (SLI_ID_Employee = '" + SLI_ID.ToString() + "') And (Sygehus_Xref_Systemer_SLI_Table.Aktiv = 'True') Order By Sygehus_Systemer.SystemNavn";
            }

            SqlCommand SQLCmd = new SqlCommand(SQLStr, SQLDBConnection) { CommandTimeout = CommandTimeOut };
            var myReader = await SQLCmd.ExecuteReaderAsync();
            while (myReader.Read())
            {
                Systems = Systems + myReader["SystemNavn"].ToString().Replace("<", "&lt;").Replace(">", "&gt;") + "<br>";
            }
            myReader.Close();
            return Systems;
        }

        /// <summary>
        /// Finds a domain account that has a mail account, either through the SLI record's primary
        /// template or through the Students record of ToUser. It resolves ToUser to a mail address
        /// from the directory when needed, then sends through that account. Failures are logged and
        /// rethrown, while a missing account is only logged.
        /// </summary>
        public async Task SendMailProfessional(string FromUser, string Domain, string MailSubject, string MailBody, string SLI_ID, string ToUser)
        {
            Utilities.AD AD_WEB = new Utilities.AD();
            string SQLStr;
            // The numeric branch puts SLI_ID into the text; the other branch uses the bound
            // @ToUser parameter.
            if (IsNumeric(SLI_ID))
            {
                SQLStr = @"
Select TOP 1 DomainAccounts.DomainAccounts_ID
From SLI
Join ConfigurationTable On (SLI.Primary_Template_Employees = ConfigurationTable.Template)  
Join DomainAccounts On (ConfigurationTable.FQDNAddUser = DomainAccounts.Domain)  
Where 
DomainAccounts.MailAccount_ID Is Not Null
And (SLI.ID  = " + SLI_ID + ")\r\n";
            }
            else
            {
                SQLStr = @"
Select TOP 1 DomainAccounts.DomainAccounts_ID
From Students
Join DomainAccounts On (Students.UserDomain = DomainAccounts.Domain)  
Where 
DomainAccounts.MailAccount_ID Is Not Null
And (Students.StudieNr  = @ToUser) 
";
            }

            DomainAccount LocalServiceAccount;
            using (var LocalSQLDBConnection = await Connect2SQLServerNoErrorHandlingAsync(""))
            {
                SqlCommand SQLCmd = new SqlCommand(SQLStr, LocalSQLDBConnection);
                SQLCmd.Parameters.AddWithValue("@ToUser", ToUser ?? "");
                var myReader = await SQLCmd.ExecuteReaderAsync();
                // No matching account: a warning is logged and the method returns without sending
                // or throwing.
                if (!myReader.HasRows)
                {
                    objEventLog.WriteEntry("Error sending mail. No rows returned - \r\n" +
                "From user - " + FromUser + "\r\n" +
                "To user - " + ToUser + "\r\n" +
                "Domain - " + Domain + "", EventLogEntryType.Warning);
                    myReader.Close();
                    return;
                }
                myReader.Read();
                // Enumerable.First throws InvalidOperationException if no entry in DomainAccounts
                // has the returned ID.
                LocalServiceAccount = DomainAccounts.First(x=> x.ID == (int)myReader["DomainAccounts_ID"]);
            }
            // A value containing "@" is used as the address unchanged. Anything else is looked up
            // as an account in Domain, and a blank result throws before anything is sent.
            if (!ToUser.Contains('@'))
            {
                var Entry = Connect2Domain(Domain);
                var ToMail = AD_WEB.GetPrimaryMailAdressNew(ToUser, Entry);
                if (string.IsNullOrEmpty(ToMail))
                {
                    throw new Exception("Error sending mail. To user mail is blank in AD - \r\n" +
                    "From user - " + FromUser + "\r\n" +
                    "To user - " + ToUser + "");
                }
                ToUser = ToMail;
            }

            // The sender address is built from the account's mail settings and domain together
            // with FromUser.
            string MailFromUser = ReturnMailSenderBasedOnMailProvider(LocalServiceAccount.MailAccount, LocalServiceAccount.MailAccount.MailServerUserName,
                LocalServiceAccount.Domain, FromUser, null);

            try
            {
                // Line breaks are removed from the body before sending, but the logged body below
                // keeps the original text.
                await SendMailAsync(LocalServiceAccount.MailAccount.ID, MailFromUser, ToUser, MailSubject, MailBody.Replace("\r\n", ""), true);
            }
            catch (Exception ex)
            {
                // Logs sender, recipient, server, subject, body and the full exception, then
                // rethrows with a bare throw so the caller still sees the original stack trace.
                objEventLog.WriteEntry("Error sending mail - " + ex.Message + "\r\n" +
                    "From user : " + FromUser + "\r\n" +
                    "To user : " + ToUser + "\r\n" +
                    "Mail server : " + LocalServiceAccount.MailAccount.MailServer + "\r\n" +
                    "Message subject : " + MailSubject + "\r\n" +
                    "Message body : " + MailBody + "\r\n" +
                    string.Join("\r\n", ex), EventLogEntryType.Error);
                throw;
            }
        }
    }
}
