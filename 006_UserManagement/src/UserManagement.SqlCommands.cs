/*
 * Runs SQL work for the UserManagement class over the shared SQLDBConnection: configured custom
 * commands, bulk loads of a DataSet into a database table, single non-query statements, and
 * dynamic drops of tables and column statistics. RunCustomSQLCommands reads CustomSQLCommands rows
 * in Priority order and runs each one either as plain SQL or, through embedded XML, as a call to
 * SP_AddUser2Group. WriteBulkAsync builds a DataTable laid out like the target table. It puts
 * program-specific fixed columns first, cleans each source value by program and administrative
 * system, and hands the table to PerformSQLAsync. DeleteTable and DeleteStatisticsFromTable both
 * run through SQLCommandAsync, which attaches optional parameters and disposes its command
 * afterwards.
 */
using System.Collections.Generic;
using System.Management;
using System.Xml;
using System;
using Microsoft.Data.SqlClient;
using UMS.Common;
using System.Data;
using System.Diagnostics.Eventing.Reader;
using System.Linq;
using System.Threading.Tasks;

namespace UserManagement
{
    public partial class UserManagement
    {
        /// <summary>
        /// Runs the custom commands stored for one program and one phase, one row at a time in
        /// Priority order. Each command is awaited before the next row is read, so later commands
        /// see the effects of earlier ones. A row with no CustomProgramStuff runs its SQLCommand
        /// text directly. A row with XML is acted on only for the UserManagement program, and only
        /// when the XML has an AddUser2Group element. Rows that match neither case are read and
        /// skipped.
        /// </summary>
        public async Task RunCustomSQLCommands(UMSPrograms ProgramName, bool RunAfterAddonFile)
        {
            // Selects whole rows so that SQLCommand, CustomProgramStuff, Description and
            // ProgramName can be read by name below.
            string SQLStr = @"
Select *
From CustomSQLCommands
Where
(ProgramName = @ProgramName)
And (RunAfterAddonFile = @RunAfterAddonFile)
Order By Priority
";
            // CommandTimeOut here is the class-level value, unlike the optional parameter of the
            // same name in SQLCommandAsync.
            SqlCommand SQLCmd = new(SQLStr, SQLDBConnection)
            {
                CommandTimeout = CommandTimeOut
            };
            SQLCmd.Parameters.AddWithValue("@ProgramName", ProgramName.ToString());
            // The flag is sent as the string "True" or "False", not as a bit value.
            SQLCmd.Parameters.AddWithValue("@RunAfterAddonFile", RunAfterAddonFile.ToString());
            SqlDataReader myReader = await SQLCmd.ExecuteReaderAsync();

            while (myReader.Read())
            {
                // Reset for each row so that XML from one row never carries over into the next.
                XmlDocument CustomProgramStuff = null;

                string SQLCommand = myReader["SQLCommand"].ToString();

                // A NULL CustomProgramStuff leaves the document null and sends the row to plain
                // SQL execution. Any non-NULL text must be well-formed XML, because LoadXml throws
                // on anything else and the run ends at that row.
                if (myReader["CustomProgramStuff"] != DBNull.Value)
                {
                    CustomProgramStuff = new XmlDocument();
                    CustomProgramStuff.LoadXml(myReader["CustomProgramStuff"].ToString());
                }

                if (CustomProgramStuff == null)
                {
                    // An empty or NULL SQLCommand makes the row do nothing, since ToString of
                    // DBNull gives an empty string.
                    if (!string.IsNullOrEmpty(SQLCommand))
                    {
                        await Write2LogFileAsync("Running custom SQL command = " + myReader["Description"].ToString(), "");

                        // The stored text runs as-is with no parameters, so it may hold any batch
                        // the database accepts.
                        SQLCmd = new SqlCommand(SQLCommand, SQLDBConnection)
                        {
                            CommandType = CommandType.Text,
                            CommandTimeout = CommandTimeOut
                        };

                        await SQLCmd.ExecuteNonQueryAsync();
                    }
                }
                else
                {
                    // The row's own ProgramName is checked against UserManagement, so XML-driven
                    // rows are handled only when this method was called for that program and are
                    // skipped for every other program.
                    if (myReader["ProgramName"].ToString() == UMSPrograms.UserManagement.ToString())
                    {
                        // Only the presence of an AddUser2Group element matters here; its content
                        // is not read.
                        XmlNodeList XMLNodeList = CustomProgramStuff.GetElementsByTagName("AddUser2Group");

                        if (XMLNodeList.Count > 0)
                        {
                            await Write2LogFileAsync("Running custom add users to group command = " + myReader["Description"].ToString(), "");

                            // Each field starts as an empty string, so an element missing from the
                            // XML reaches the procedure as an empty string rather than NULL.
                            string Activity = "";
                            string ActivityID = "";
                            string ShortDescription = "";
                            string Description = "";
                            string DisplayName = "";

                            // Only the first element with each tag name is used, wherever it sits
                            // in the document, and InnerXml keeps any child markup as text; for
                            // example, <Activity>Math</Activity> gives Activity = "Math".
                            XMLNodeList = CustomProgramStuff.GetElementsByTagName("Activity");
                            if (XMLNodeList.Count > 0)
                            {
                                Activity = XMLNodeList.Item(0).InnerXml;
                            }
                            XMLNodeList = CustomProgramStuff.GetElementsByTagName("ActivityID");
                            if (XMLNodeList.Count > 0)
                            {
                                ActivityID = XMLNodeList.Item(0).InnerXml;
                            }
                            XMLNodeList = CustomProgramStuff.GetElementsByTagName("ShortDescription");
                            if (XMLNodeList.Count > 0)
                            {
                                ShortDescription = XMLNodeList.Item(0).InnerXml;
                            }
                            XMLNodeList = CustomProgramStuff.GetElementsByTagName("Description");
                            if (XMLNodeList.Count > 0)
                            {
                                Description = XMLNodeList.Item(0).InnerXml;
                            }
                            XMLNodeList = CustomProgramStuff.GetElementsByTagName("DisplayName");
                            if (XMLNodeList.Count > 0)
                            {
                                DisplayName = XMLNodeList.Item(0).InnerXml;
                            }
                            // The row's SQLCommand text goes to SP_AddUser2Group as its last
                            // argument, as a parameter value, instead of being run here.
                            SQLCmd = new SqlCommand("Exec [SP_AddUser2Group] @Activity, @ActivityID, @DisplayName, @ShortDescription, @Description, @SQLCommand", SQLDBConnection)
                            {
                                CommandType = CommandType.Text,
                                CommandTimeout = CommandTimeOut
                            };
                            SQLCmd.Parameters.AddWithValue("@Activity", Activity);
                            SQLCmd.Parameters.AddWithValue("@ActivityID", ActivityID);
                            SQLCmd.Parameters.AddWithValue("@DisplayName", DisplayName);
                            SQLCmd.Parameters.AddWithValue("@ShortDescription", ShortDescription);
                            SQLCmd.Parameters.AddWithValue("@Description", Description);
                            SQLCmd.Parameters.AddWithValue("@SQLCommand", SQLCommand);

                            await SQLCmd.ExecuteNonQueryAsync();
                        }
                    }
                }
            }
            myReader.Close();
        }

        /// <summary>
        /// Copies the first table of TempDataset into a DataTable laid out like DBTableName and
        /// passes it to PerformSQLAsync. The layout puts the program-specific fixed columns first,
        /// then one column per source column in source order, so source column i always lands at
        /// position i + StartCount. Each value is cleaned by UMSProgram, AdminSystem and column
        /// name before it is stored. TempDataset and the built table are both disposed at the end,
        /// so the caller must not use the DataSet afterwards.
        /// </summary>
        public async Task WriteBulkAsync(DataSet TempDataset, string DBTableName, UMSPrograms UMSProgram, AdminSystems AdminSystem, Dictionary<string, string> ExtraInfo, string AddOnLogLine = "")
        {
            DateTime Date;
            string Value = "";
            int Count = 0;
            // Lowercased to match the lowercased source column names, although the comparison
            // below ignores case anyway.
            string IncreaseIDWithStr = "UMS_IDFromAdministrativeSystem".ToLower();
            // When no ExtraInfo key matches, FirstOrDefault returns a default pair whose Value is
            // null, which turns off the ID prefix further down. This lookup and every other
            // ExtraInfo lookup match keys without regard to case.
            string IncreaseIDWith = ExtraInfo.FirstOrDefault(x => x.Key.ToString().Equals("increaseidwith", StringComparison.OrdinalIgnoreCase)).Value;
            // Replacement end date, thirty days from today, used for PowerSchool end-date columns
            // that hold "01-01-1753".
            DateTime EndDate = DateTime.Today.AddDays(Convert.ToDouble(30));
            // Number of fixed leading columns; it stays 0 for programs that the per-row switch
            // does not list.
            int StartCount = 0;

            List<string> Fields = new();

            // The fixed columns come first in Fields, in this order, because the row loop fills
            // them by name or at position 0 and then shifts every source column by their count.
            switch (UMSProgram)
            {
                case UMSPrograms.AdminServers:
                    Fields = Fields.Concat(["SkemaBrikkerAdminServers_ID"]).ToList();
                    break;
                case UMSPrograms.UserManagement:
                    // Fourteen names, matching StartCount = 14 below. SSNSerial is the only one
                    // not filled from ExtraInfo; it is derived from the cpr column instead.
                    Fields = Fields.Concat(["Template", "Action", "AdminSystem", "UserType", "RecordType", "PrimaryTemplate", "GetUsers_ID", "AdminServers_ID", "UserTypes_ID", "AdminSystems_ID", "TemplateNumber", "PrimaryTemplateNumber", "UserDomain", "SSNSerial"]).ToList();
                    break;
                case UMSPrograms.ReadGradesFromFile:
                    Fields = Fields.Concat(["GradesAdminServers_ID"]).ToList();
                    break;
                case UMSPrograms.ReadExamsFromFile:
                    Fields = Fields.Concat(["ExamsAdminServers_ID"]).ToList();
                    break;
            }

            // Adds one target column name per source column. For SkemaBrikker and iSBU under
            // UserManagement, some short source names are renamed to their longer target names;
            // names not listed pass through unchanged.
            foreach (DataColumn dataRow in TempDataset.Tables[0].Columns)
            {
                string ColumnName = dataRow.ColumnName;

                switch (UMSProgram)
                {
                    case UMSPrograms.UserManagement:
                        switch (AdminSystem)
                        {
                            case AdminSystems.SkemaBrikker:
                            case AdminSystems.iSBU:
                                if (ColumnName.Equals("Employee_JobResp_ShortDesc", StringComparison.OrdinalIgnoreCase))
                                    ColumnName = "Employee_JobResponsibility_ShortDescription";
                                else if (ColumnName.Equals("Employee_JobResp_Desc", StringComparison.OrdinalIgnoreCase))
                                    ColumnName = "Employee_JobResponsibility_Description";
                                else if (ColumnName.Equals("Employee_JobEmp_Desc", StringComparison.OrdinalIgnoreCase))
                                    ColumnName = "Employee_JobEmployment_Description";
                                else if (ColumnName.Equals("Employee_Office_ShortDesc", StringComparison.OrdinalIgnoreCase))
                                    ColumnName = "Employee_Office_ShortDescription";
                                else if (ColumnName.Equals("Employee_Part_sal_cntr", StringComparison.OrdinalIgnoreCase))
                                    ColumnName = "Employee_Part_salary_counter";
                                else if (ColumnName.Equals("Employee_part_sal_denom", StringComparison.OrdinalIgnoreCase))
                                    ColumnName = "Employee_Part_salary_denominator";
                                else if (ColumnName.Equals("Employee_wktime_short_desc", StringComparison.OrdinalIgnoreCase))
                                    ColumnName = "Employee_Worktime_short_description";
                                else if (ColumnName.Equals("Employee_NoteTypeShortDesc", StringComparison.OrdinalIgnoreCase))
                                    ColumnName = "Employee_NoteTypeShortDescription";
                                else if (ColumnName.Equals("DepartureCause_Short_Desc", StringComparison.OrdinalIgnoreCase))
                                    ColumnName = "DepartureCause_Short_Description";
                                else if (ColumnName.Equals("RegistrationForm_Short_Desc", StringComparison.OrdinalIgnoreCase))
                                    ColumnName = "RegistrationForm_Short_Description";
                                else if (ColumnName.Equals("Activity_ResponsebilityAcc", StringComparison.OrdinalIgnoreCase))
                                    ColumnName = "Activity_ResponsebilityAccount";
                                else if (ColumnName.Equals("Employee_WorkAgreement_Desc", StringComparison.OrdinalIgnoreCase))
                                    ColumnName = "Employee_WorkAgreement_Description";
                                else if (ColumnName.Equals("Activity_EducationDescShort", StringComparison.OrdinalIgnoreCase))
                                    ColumnName = "Activity_EducationDescriptionShort";
                                else if (ColumnName.Equals("Activity_ProjectDescShort", StringComparison.OrdinalIgnoreCase))
                                    ColumnName = "Activity_ProjectDescriptionShort";
                                break;
                        }
                        break;
                }

                // Every source column adds exactly one name, even when renamed, which keeps source
                // and result columns aligned by position.
                Fields.Add(ColumnName);
            }

            // The table from GetTable supplies the target column types, and every name in Fields
            // must exist in it, or ToTable fails.
            DataTable tableColumns = GetTable(DBTableName);

            // ToTable with distinct set to false keeps the columns in the order Fields gives,
            // which is what makes the writes by position valid. Copy then gives a separate table
            // to append rows to.
            DataTable resultTable = tableColumns.DefaultView.ToTable(false, Fields.ToArray()).Copy();

            foreach (DataRow Row in TempDataset.Tables[0].Rows)
            {
                // NewRow takes the schema of resultTable; any cell not written below keeps the
                // row's default value.
                DataRow NewDataRow = resultTable.NewRow();

                // Fixed columns are filled from ExtraInfo for every row, and StartCount is set to
                // their count, the same value on every row.
                switch (UMSProgram)
                {
                    case UMSPrograms.AdminServers:
                        // Position 0 is the single fixed column this program adds.
                        NewDataRow[0] = ExtraInfo.FirstOrDefault(x => x.Key.ToString().Equals("skemabrikkeradminservers_id", StringComparison.OrdinalIgnoreCase)).Value;
                        StartCount = 1;
                        break;
                    case UMSPrograms.UserManagement:
                        NewDataRow["Template"] = ExtraInfo.FirstOrDefault(x => x.Key.ToString().Equals("template", StringComparison.OrdinalIgnoreCase)).Value;
                        NewDataRow["Action"] = ExtraInfo.FirstOrDefault(x => x.Key.ToString().Equals("action", StringComparison.OrdinalIgnoreCase)).Value;
                        NewDataRow["AdminSystem"] = ExtraInfo.FirstOrDefault(x => x.Key.ToString().Equals("adminsystem", StringComparison.OrdinalIgnoreCase)).Value;
                        NewDataRow["UserType"] = ExtraInfo.FirstOrDefault(x => x.Key.ToString().Equals("usertype", StringComparison.OrdinalIgnoreCase)).Value;
                        NewDataRow["RecordType"] = ExtraInfo.FirstOrDefault(x => x.Key.ToString().Equals("recordtype", StringComparison.OrdinalIgnoreCase)).Value;
                        NewDataRow["PrimaryTemplate"] = ExtraInfo.FirstOrDefault(x => x.Key.ToString().Equals("primarytemplate", StringComparison.OrdinalIgnoreCase)).Value;
                        NewDataRow["GetUsers_ID"] = ExtraInfo.FirstOrDefault(x => x.Key.ToString().Equals("getusers_id", StringComparison.OrdinalIgnoreCase)).Value;
                        NewDataRow["AdminServers_ID"] = ExtraInfo.FirstOrDefault(x => x.Key.ToString().Equals("adminservers_id", StringComparison.OrdinalIgnoreCase)).Value;
                        NewDataRow["UserTypes_ID"] = ExtraInfo.FirstOrDefault(x => x.Key.ToString().Equals("usertypes_id", StringComparison.OrdinalIgnoreCase)).Value;
                        NewDataRow["AdminSystems_ID"] = ExtraInfo.FirstOrDefault(x => x.Key.ToString().Equals("adminsystems_id", StringComparison.OrdinalIgnoreCase)).Value;
                        NewDataRow["TemplateNumber"] = ExtraInfo.FirstOrDefault(x => x.Key.ToString().Equals("templatenumber", StringComparison.OrdinalIgnoreCase)).Value;
                        NewDataRow["PrimaryTemplateNumber"] = ExtraInfo.FirstOrDefault(x => x.Key.ToString().Equals("primarytemplatenumber", StringComparison.OrdinalIgnoreCase)).Value;
                        NewDataRow["UserDomain"] = ExtraInfo.FirstOrDefault(x => x.Key.ToString().Equals("userdomain", StringComparison.OrdinalIgnoreCase)).Value;
                        StartCount = 14;
                        break;
                    case UMSPrograms.ReadGradesFromFile:
                        NewDataRow[0] = ExtraInfo.FirstOrDefault(x => x.Key.ToString().Equals("gradesadminservers_id", StringComparison.OrdinalIgnoreCase)).Value;
                        StartCount = 1;
                        break;
                    case UMSPrograms.ReadExamsFromFile:
                        NewDataRow[0] = ExtraInfo.FirstOrDefault(x => x.Key.ToString().Equals("examsadminservers_id", StringComparison.OrdinalIgnoreCase)).Value;
                        StartCount = 1;
                        break;
                    default:
                        break;
                }

                // Count indexes the source column and Count + StartCount gives the target
                // position; for UserManagement, the third source column (Count = 2) goes to
                // position 16.
                Count = 0;
                foreach (DataColumn Column in TempDataset.Tables[0].Columns)
                {
                    string ColumnName = Column.ColumnName.ToLower();
                    Value = "";

                    // DBNull becomes a null Value, and a null Value is never written, so the
                    // target cell keeps its default.
                    if (Row[Column.ColumnName] == DBNull.Value)
                        Value = null;
                    else
                        Value = Row[Column.ColumnName].ToString();

                    // A DateTime headed for a DateOnly column is converted and stored directly,
                    // and setting Value to null then skips the string write at the end of the
                    // loop. The type check looks up the target column by position.
                    if (Value != null && resultTable.Columns[Count + StartCount].DataType == typeof(DateOnly) && Row[Column.ColumnName] is DateTime)
                    {
                        Date = (DateTime)Row[Column.ColumnName];
                        NewDataRow[Count + StartCount] = DateOnly.FromDateTime(Date);

                        Value = null;
                    }

                    // The cleanup is chosen first by program, then by lowercased column name, and
                    // for some programs also by administrative system. Each branch either rewrites
                    // Value, or writes the cell itself and sets Value to null.
                    switch (UMSProgram)
                    {
                        case UMSPrograms.AdminServers:
                            switch (ColumnName)
                            {
                                // A time of "24:00" is stored as "23:59"; any other time is left
                                // unchanged.
                                case "endtime" when Value is not null:
                                    if (Value == "24:00")
                                        Value = "23:59";
                                    break;
                                case "starttime" when Value is not null:
                                    if (Value == "24:00")
                                        Value = "23:59";
                                    break;
                            }
                            switch (AdminSystem)
                            {
                                case AdminSystems.STADS:
                                    switch (ColumnName)
                                    {
                                        // For STADS a single trailing period is removed, so
                                        // "Math." becomes "Math"; only one is cut, so "Math.."
                                        // becomes "Math.".
                                        case "activity" when AdminSystem == AdminSystems.STADS:
                                        case "descriptionshort" when AdminSystem == AdminSystems.STADS:
                                            if (Value is not null)
                                            {
                                                if (Value.EndsWith('.'))
                                                {
                                                    Value = Value[..^1];
                                                }
                                            }                                            
                                            break;
                                    }
                                    break;
                            }
                            break;
                        case UMSPrograms.UserManagement:
                            switch (ColumnName)
                            {
                                // A ten-character cpr value for which IsNumeric holds puts its
                                // last four characters into SSNSerial, so "1234567890" gives
                                // "7890". The cpr value itself is still written to its own column
                                // below.
                                case "cpr":
                                    if (Value is not null)
                                    {
                                        if ((Value.Length == 10) && IsNumeric(Value))
                                        {
                                            NewDataRow["SSNSerial"] = Value[6..10];
                                        }
                                    }
                                    break;
                            }
                            switch (AdminSystem)
                            {
                                case AdminSystems.SkemaBrikker:
                                case AdminSystems.iSBU:
                                    switch (ColumnName)
                                    {
                                        // Keeps everything before the last space, so "A B C"
                                        // becomes "A B"; a value without a space is kept whole.
                                        case "publicregisteredfirstname":
                                            if (Value is not null)
                                            {
                                                if (Value.Contains(' '))
                                                {
                                                    Value = Value[..Value.LastIndexOf(' ')];
                                                }
                                            }
                                            break;

                                        // Keeps the part after the last space, so "A B C" becomes
                                        // "C". With no space the value becomes null and the cell
                                        // is left unset.
                                        case "publicregisteredsurname":
                                            if (Value is not null)
                                            {
                                                if (Value.Contains(' '))
                                                {
                                                    Value = Value[Value.LastIndexOf(' ')..].Trim(' ');
                                                }
                                                else
                                                {
                                                    Value = null;
                                                }
                                            }
                                            break;

                                        // Same split as the first name above, with surrounding
                                        // spaces trimmed.
                                        case "internship_contactname":
                                            if (Value is not null)
                                            {
                                                if (Value.Contains(' '))
                                                {
                                                    Value = Value[..Value.LastIndexOf(' ')].Trim(' ');
                                                }
                                            }
                                            break;

                                        // Same split as the surname above, starting one character
                                        // past the last space; a value without a space becomes
                                        // null.
                                        case "internship_contactsurname":
                                            if (Value is not null)
                                            {
                                                if (Value.Contains(' '))
                                                {
                                                    Value = Value[(Value.LastIndexOf(' ') + 1)..].Trim(' ');
                                                }
                                                else
                                                {
                                                    Value = null;
                                                }
                                            }
                                            break;
                                    }
                                    break;

                                case AdminSystems.STADS:
                                    switch (ColumnName)
                                    {
                                        case "fornavne":
                                        case "efternavn":
                                            if (AdminSystem == AdminSystems.STADS)
                                            { 
                                                if (Value is not null)
                                                {                                            
                                                    // Only rows whose Rowtype starts with "Censor" are
                                                    // split, so the source table needs a Rowtype column.
                                                    // For such rows a combined "X, Y" gives fornavne =
                                                    // "Y" and efternavn = "X". An efternavn with no
                                                    // comma becomes null, while a fornavne with no comma
                                                    // is kept.
                                                    if (Row["Rowtype"].ToString().StartsWith("Censor", StringComparison.OrdinalIgnoreCase))
                                                    {
                                                        Value = Value.Trim(' ');
                                                        if (ColumnName == "fornavne")
                                                        {
                                                            if (Value.Contains(','))
                                                            {
                                                                Value = Value[(Value.LastIndexOf(',') + 1)..].Trim(' ');
                                                            }
                                                        }
                                                        else
                                                        {
                                                            if (Value.Contains(','))
                                                            {
                                                                Value = Value[..Value.LastIndexOf(',')].Trim(' ');
                                                            }
                                                            else
                                                            {
                                                                Value = null;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            break;

                                        // Trailing-period removal, the same as for the STADS
                                        // activity columns under AdminServers.
                                        case "aktivitet":
                                        case "skolefag_kort_betegnelse":
                                            if (Value is not null)
                                            {
                                                if (Value.EndsWith('.'))
                                                {
                                                    Value = Value[..^1];
                                                }
                                            }                                                                                        
                                            break;
                                    }
                                    break;

                                case AdminSystems.PowerSchool:
                                    switch (ColumnName)
                                    {
                                        case "slutdato":
                                        case "aktiviteter_slutdato":
                                            // An end date equal to "01-01-1753" is replaced by
                                            // EndDate in dd-MM-yyyy form. The "00".Substring pads
                                            // day and month to two digits, so day 5 becomes "05"
                                            // and month 11 stays "11".
                                            if (Value == "01-01-1753")
                                            {
                                                Value = "00".Substring(0, 2 - EndDate.Day.ToString().Length) + EndDate.Day.ToString()
                                                        + "-"
                                                        + "00".Substring(0, 2 - EndDate.Month.ToString().Length) + EndDate.Month.ToString()
                                                        + "-"
                                                        + EndDate.Year.ToString();
                                            }
                                            break;

                                        // Null or empty preferred names match these guarded cases
                                        // first and are left alone, so the unguarded cases below
                                        // only ever see non-empty text.
                                        case "preferedname" when string.IsNullOrEmpty(Value):
                                        case "preferedsurname" when string.IsNullOrEmpty(Value):
                                            break;

                                        // Keeps everything up to the last space and trims it: " A
                                        // B C " is trimmed to "A B C", the last space is at index
                                        // 3, and "A B " trims to "A B".
                                        case "preferedname":
                                            if (Value is not null)
                                            {
                                                Value = Value.Trim(' ');
                                                if (Value.Contains(' '))
                                                {
                                                    Value = Value[..(Value.LastIndexOf(' ') + 1)].Trim(' ');
                                                }
                                            }
                                            break;

                                        // Keeps the text after the last space, so "A B C" becomes
                                        // "C". With no space it becomes an empty string, which,
                                        // unlike null, is written to the cell.
                                        case "preferedsurname":
                                            Value = Value.Trim(' ');
                                            if (Value.Contains(' '))
                                            {
                                                Value = Value[Value.LastIndexOf(' ')..].Trim(' ');
                                            }
                                            else
                                            {
                                                Value = "";
                                            }
                                            break;
                                    }
                                    break;

                                // Same name splits as PowerSchool, applied to fornavne and
                                // efternavn as well as to the preferred-name columns; null values
                                // are caught by the guarded cases first.
                                case AdminSystems.Aladdin:
                                    switch (ColumnName)
                                    {
                                        case "fornavne" when Value is null:
                                        case "efternavn" when Value is null:
                                            break;

                                        case "fornavne":
                                            Value = Value.Trim(' ');
                                            if (Value.Contains(' '))
                                            {
                                                Value = Value[..(Value.LastIndexOf(' ') + 1)].Trim(' ');
                                            }
                                            break;

                                        case "efternavn":
                                            Value = Value.Trim(' ');
                                            if (Value.Contains(' '))
                                            {
                                                Value = Value[Value.LastIndexOf(' ')..].Trim(' ');
                                            }
                                            else
                                            {
                                                Value = "";
                                            }
                                            break;

                                        case "preferedname" when string.IsNullOrEmpty(Value):
                                        case "preferedsurname" when string.IsNullOrEmpty(Value):
                                            break;

                                        case "preferedname":
                                            if (Value is not null)
                                            {
                                                Value = Value.Trim(' ');
                                                if (Value.Contains(' '))
                                                {
                                                    Value = Value[..(Value.LastIndexOf(' ') + 1)].Trim(' ');
                                                }
                                            }
                                            break;

                                        case "preferedsurname":
                                            Value = Value.Trim(' ');
                                            if (Value.Contains(' '))
                                            {
                                                Value = Value[Value.LastIndexOf(' ')..].Trim(' ');
                                            }
                                            else
                                            {
                                                Value = "";
                                            }
                                            break;
                                    }
                                    break;
                            }
                            break;
                        case UMSPrograms.ReadGradesFromFile:
                            switch (ColumnName)
                            {
                                // As under AdminServers, "24:00" becomes "23:59"; a null time
                                // breaks out before the inner switch.
                                case "endtime":
                                case "starttime":
                                    if (Value is null)
                                    { 
                                        break; 
                                    }

                                    switch (Value)
                                    {
                                        case "24:00":
                                            Value = "23:59";
                                            break;                                        
                                    }
                                    break;

                                // The ects value is copied as its original object, skipping string
                                // conversion, and Value is set to null so the generic write below
                                // does not overwrite it; a DBNull source value is copied as
                                // DBNull.
                                case "ects":
                                    Value = null;
                                    NewDataRow[Count + StartCount] = Row[Column.ColumnName];
                                    break;
                            }
                            break;

                        // Same time handling as for grades, without the ects special case.
                        case UMSPrograms.ReadExamsFromFile:
                            switch (ColumnName)
                            {
                                case "endtime":
                                case "starttime":
                                    if (Value is null)
                                    {
                                        break;
                                    }

                                    switch (Value)
                                    {
                                        case "24:00":
                                            Value = "23:59";
                                            break;
                                    }
                                    break;
                            }
                            break;
                    }

                    // Only non-null values are written here. Null covers DBNull source values,
                    // cells already written directly and values cleared by the cleanup above.
                    if (Value is not null)
                    {
                        // The UMS_IDFromAdministrativeSystem column gets the increaseidwith prefix
                        // unless that value is missing, empty or "0"; a prefix of "7" and a value
                        // of "123" give "7_123".
                        if (ColumnName.Equals(IncreaseIDWithStr, StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(IncreaseIDWith) && IncreaseIDWith != "0" )
                        {
                            Value = IncreaseIDWith + "_" + Value;                            
                        }

                        // NUL characters are removed and outer whitespace trimmed before storing,
                        // and the DataTable converts the string to the column's type.
                        NewDataRow[Count + StartCount] = Value.ToString().Replace("\0", "").Trim();
                    }
                    // Count advances for every source column, including ones not written, so the
                    // mapping by position holds.
                    Count++;
                }
                resultTable.Rows.Add(NewDataRow);
            }

            // PerformSQLAsync receives the complete table once every row is built, and both tables
            // are disposed only after it has finished.
            await PerformSQLAsync(resultTable, DBTableName, null, AddOnLogLine);
            resultTable.Dispose();
            TempDataset.Dispose();
        }

        /// <summary>
        /// Runs one non-query statement on SQLDBConnection with an optional parameter list. The
        /// timeout parameter hides the class member of the same name and defaults to 1800 seconds.
        /// The command is disposed in finally, so it is released whether execution succeeds or
        /// throws; exceptions still reach the caller.
        /// </summary>
        public async Task SQLCommandAsync(string SQLStr, int CommandTimeOut = 1800, List<SqlParameter> parameters = null)
        {
            SqlCommand SQLCmd = new(SQLStr, SQLDBConnection)
            {
                CommandTimeout = CommandTimeOut
            };
            try
            {
                // Parameters are added in list order, and a null list runs the statement without
                // any.
                if (parameters is not null)
                {
                    foreach (SqlParameter item in parameters)
                    {
                        SQLCmd.Parameters.Add(item);
                    }
                }
                await SQLCmd.ExecuteNonQueryAsync();
            }
            finally
            {
                SQLCmd?.Dispose();                    
            }  
        }

        /// <summary>
        /// Drops every table whose name equals TableName, comparing both sides through Lower so
        /// case is ignored. If no table matches, the cursor returns no rows and nothing is dropped.
        /// The name travels as a parameter, and only the matched name read from INFORMATION_SCHEMA
        /// goes into the dynamic DROP statement, in square brackets. A null TableName is sent as an
        /// empty string so the parameter always has a value.
        /// </summary>
        public async Task DeleteTable(string TableName)
        {
            await SQLCommandAsync(@"
Declare @sql nvarchar(max)
Declare @TABLE_NAME nvarchar(max)

Declare Fields_Cursor CURSOR LOCAL FAST_FORWARD For
SELECT TABLE_NAME
FROM INFORMATION_SCHEMA.TABLES
WHERE
(Lower(TABLE_NAME) = Lower(@TableName))
OPEN Fields_Cursor
FETCH NEXT FROM Fields_Cursor INTO @TABLE_NAME
While @@FETCH_STATUS = 0
BEGIN
	set @sql = N'Drop Table [' + @TABLE_NAME + ']'
	exec sp_executesql @sql
FETCH NEXT FROM Fields_Cursor INTO @TABLE_NAME
End
CLOSE Fields_Cursor
DEALLOCATE Fields_Cursor
", parameters: new List<SqlParameter> { new("@TableName", TableName ?? string.Empty) });
        }

        /// <summary>
        /// Drops every statistics object on the table TableName that includes the column
        /// ColumnName, one DROP STATISTICS per distinct name, in name order. The table is found
        /// with OBJECT_ID and the column by exact name; when nothing matches, the cursor is empty
        /// and nothing is dropped. The dynamic statement always names the dbo schema, with the
        /// table and statistics names in square brackets. Null arguments are sent as empty strings.
        /// </summary>
        public async Task DeleteStatisticsFromTable(string TableName, string ColumnName)
        {
            await SQLCommandAsync(@"
Declare @TableName NvarChar(1000) = @TableNameValue
Declare @sql nvarchar(max) = ''
declare @IndexName nvarchar(max) = ''

DECLARE @MainStudents_Cursor CURSOR 
Declare Fields_Cursor CURSOR LOCAL FAST_FORWARD For  
SELECT Distinct sys.stats.Name
FROM sys.tables
JOIN SYS.columns ON sys.tables.object_id = SYS.columns.object_id
Join sys.stats On sys.stats.object_id = sys.tables.object_id
Join sys.stats_columns On sys.stats_columns.object_id = sys.stats.object_id 
	And sys.stats_columns.stats_id = sys.stats.stats_id
	And sys.stats_columns.column_id = SYS.columns.column_id

WHERE 
sys.tables.object_id = OBJECT_ID(@TableName)
And SYS.columns.name = @ColumnNameValue
Order by sys.stats.name
OPEN Fields_Cursor 
FETCH NEXT FROM Fields_Cursor INTO @IndexName
While @@FETCH_STATUS = 0
BEGIN
    Set @sql = N'DROP STATISTICS [dbo].[' + @TableName + '].[' + @IndexName + ']'
    Exec sp_executesql @sql
FETCH NEXT FROM Fields_Cursor INTO @IndexName
End
CLOSE Fields_Cursor
DEALLOCATE Fields_Cursor
", parameters: new List<SqlParameter> { new("@TableNameValue", TableName ?? string.Empty), new("@ColumnNameValue", ColumnName ?? string.Empty) });
        }
    }
}
