/*
 * Reads and reshapes the schema of a SQL Server database, mostly through the shared
 * SQLDBConnection, which has to be open before these members run because ADO.NET commands do not
 * open it themselves. The existence checks send a parameterised catalog query and return whether
 * the reader produced any row, closing the reader before they return. Other members drop a table's
 * indexes or foreign keys with server-side cursors, and build an empty DataTable that mirrors a
 * table's non-identity columns. Further members create a table from a .NET type's properties and
 * build or run INSERT ... SELECT copies between tables that share columns. CreateTable records
 * each name in TablesCreated, so a later call for the same name returns without touching the
 * database. GetTableCreatedDate is the one member that opens and disposes a connection of its own.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using UMS.Common;
using UMS.Data.Controllers;

namespace UserManagement
{
    public partial class UserManagement
    {
        /// <summary>
        /// Passes the name to OBJECT_ID with type 'U', so only user tables match and an unqualified
        /// name resolves in the caller's default schema. A null name becomes an empty string,
        /// OBJECT_ID returns NULL, no row comes back and the result is false.
        /// </summary>
        public async Task<Boolean> DoesTableExist(String TableName)
        {
            String SQLStr = @"
SELECT Top 1 sys.tables.name
FROM sys.tables
Join sys.schemas On sys.schemas.schema_id = sys.tables.schema_id
WHERE
object_id = OBJECT_ID(@TableName, 'U')
--And Lower(sys.schemas.name) = 'dbo'
";
            SqlCommand SQLCmd = new SqlCommand(SQLStr, this.SQLDBConnection) { CommandTimeout = this.CommandTimeOut };
            SQLCmd.Parameters.AddWithValue("@TableName", TableName ?? "");
            var myReader = await SQLCmd.ExecuteReaderAsync();

            // Only the presence of a row matters, so HasRows is tested without calling Read. The
            // reader is closed on both paths because the shared connection can hold only one open
            // reader at a time unless MARS is enabled.
            if (myReader.HasRows == false)
            {
                myReader.Close();
                return false;
            }

            myReader.Close();
            return true;
        }

        /// <summary>
        /// Both sides are lowered, so 'users' and 'userid' match table Users and column UserID
        /// whatever the collation. INFORMATION_SCHEMA.COLUMNS spans every schema and also lists
        /// view columns, so a view, or a table in another schema, with that name also yields true.
        /// </summary>
        public async Task<Boolean> DoesColumnExistInTableAsync(String TableName, String ColumnName)
        {
            String SQLStr = @"
Select COLUMN_NAME
From INFORMATION_SCHEMA.COLUMNS
Where
(Lower(TABLE_NAME) = Lower(@TableName))
And(Lower(COLUMN_NAME) = Lower(@ColumnName))
";
            SqlCommand SQLCmd = new SqlCommand(SQLStr, this.SQLDBConnection) { CommandTimeout = this.CommandTimeOut };
            SQLCmd.Parameters.AddWithValue("@TableName", TableName ?? "");
            SQLCmd.Parameters.AddWithValue("@ColumnName", ColumnName ?? "");
            var myReader = await SQLCmd.ExecuteReaderAsync();

            if (myReader.HasRows == true)
            {
                myReader.Close();
                return true;
            }
            myReader.Close();
            return false;
        }

        /// <summary>
        /// No CommandTimeout is set here, so SqlCommand's default of 30 seconds applies rather than
        /// this.CommandTimeOut. Type 'P' limits the match to T-SQL stored procedures.
        /// </summary>
        public async Task<Boolean> DoesStoredProcedureExistAsync(String StoredProcedureName)
        {
            String SQLStr = "SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(@ObjectName, 'P')";

            SqlCommand SQLCmd = new SqlCommand(SQLStr, this.SQLDBConnection);
            SQLCmd.Parameters.AddWithValue("@ObjectName", StoredProcedureName ?? "");

            var myReader = await SQLCmd.ExecuteReaderAsync();

            if (myReader.HasRows == false)
            {
                myReader.Close();
                return false;
            }
            myReader.Close();
            return true;
        }

        public async Task<Boolean> DoesIndexExist(String IndexName, String TableName)
        {
            // The batch first looks up the table's stored name with a case-insensitive match and
            // keeps it in @TableName. If nothing matches, the variable stays NULL, OBJECT_ID(NULL)
            // is NULL, the index query returns no row and the result is false.
            String SQLStr = @"
Declare @TableName NvarChar(1000) = (SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES WHERE (Lower(TABLE_NAME) = Lower(@SearchTableName)))
SELECT * FROM sys.indexes WHERE Lower(name) = Lower(@IndexName) AND object_id = OBJECT_ID(@TableName)
";
            SqlCommand SQLCmd = new SqlCommand(SQLStr, this.SQLDBConnection);
            // The parameter is called @SearchTableName because the batch itself declares
            // @TableName, and a parameter of the same name would collide with that declaration.
            SQLCmd.Parameters.AddWithValue("@SearchTableName", TableName ?? "");
            SQLCmd.Parameters.AddWithValue("@IndexName", IndexName ?? "");

            var myReader = await SQLCmd.ExecuteReaderAsync();

            if (myReader.HasRows == false)
            {
                myReader.Close();
                return false;
            }
            myReader.Close();
            return true;
        }

        public async Task DeleteAllIndexesFromTable(String TableName)
        {
            // The name is embedded as a literal with its single quotes doubled, so Kid's_List
            // becomes 'Kid''s_List'. HEAP rows in sys.indexes stand for a table without a
            // clustered index and carry no index name, so they are filtered out; the primary key
            // is also kept. Every other index is dropped one by one through sp_executesql, always
            // qualified with the dbo schema.
            String SQLStr = @"
Declare @TableName NvarChar(1000) = (SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES WHERE (Lower(TABLE_NAME) = Lower('" + TableName?.Replace("'", "''") + @"')))

declare @IndexName sysname
Declare @sql nvarchar(max) = ''
       
DECLARE @MainStudents_Cursor CURSOR 
Declare Fields_Cursor CURSOR LOCAL FAST_FORWARD For  
Select sys.[indexes].[name] 
FROM sys.[tables]
JOIN sys.[indexes] On sys.[tables].[object_id] = sys.[indexes].[object_id] 
WHERE 
(sys.[tables].[is_ms_shipped] = 0)
And (sys.[indexes].[type_desc] <> 'HEAP')
And (sys.[tables].[name] = @TableName) 
And (sys.[indexes].is_primary_key = 'False') 
Order By sys.[indexes].[name]
OPEN Fields_Cursor 
FETCH NEXT FROM Fields_Cursor INTO @IndexName
While @@FETCH_STATUS = 0
BEGIN
    Set @sql = N'drop index [' + @IndexName + '] On [dbo].[' + @TableName + ']'
    Exec sp_executesql @sql
FETCH NEXT FROM Fields_Cursor INTO @IndexName
End
CLOSE Fields_Cursor
DEALLOCATE Fields_Cursor
";
            // The whole cursor batch is sent in one call, so each index is dropped on the server
            // without any rows coming back to this code.
            await this.SQLCommandAsync(SQLStr, 1800, null);
        }

        /// <summary>
        /// The table name is concatenated into the text unchanged, so a name that needs brackets or
        /// a schema must arrive already written that way. TOP 1 keeps the read to at most one row.
        /// </summary>
        public async Task<bool> DoesTableHaveRows(String Tablename)
        {
            String SQLStr = "Select Top 1 * From " + Tablename;
            SqlCommand SQLCmd = new SqlCommand(SQLStr, this.SQLDBConnection) { CommandTimeout = this.CommandTimeOut };
            SqlDataReader myReader = await SQLCmd.ExecuteReaderAsync();
            if (myReader.HasRows == true)
            {
                myReader.Close();
                return true;
            }
            myReader.Close();
            return false;
        }

        /// <summary>
        /// Type 'V' restricts the match to views; like the other object checks, this query runs
        /// with the default 30-second timeout.
        /// </summary>
        public async Task<Boolean> DoesViewExistAsync(String ViewName)
        {
            String SQLStr = "SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(@ObjectName, 'V')";
            SqlCommand SQLCmd = new SqlCommand(SQLStr, this.SQLDBConnection);
            SQLCmd.Parameters.AddWithValue("@ObjectName", ViewName ?? "");

            var myReader = await SQLCmd.ExecuteReaderAsync();
            if (myReader.HasRows == false)
            {
                myReader.Close();
                return false;
            }
            myReader.Close();
            return true;
        }

        public async Task DeleteAllForeignKeyConstraintsFromTable(String TableName)
        {
            // TABLE_CONSTRAINTS lists a foreign key under the table that declares it. Only keys
            // declared on this table are dropped, and keys in other tables that reference it
            // remain. The table name is resolved case-insensitively, in the same way as in
            // DeleteAllIndexesFromTable.
            String SQLStr = @"
Declare @TableName NvarChar(1000) = (SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES WHERE (Lower(TABLE_NAME) = Lower('" + TableName?.Replace("'", "''") + @"')))

declare @ConstraintName sysname
Declare @sql nvarchar(max) = ''
       
DECLARE @MainStudents_Cursor CURSOR 
Declare Fields_Cursor CURSOR LOCAL FAST_FORWARD For  
Select INFORMATION_SCHEMA.TABLE_CONSTRAINTS.CONSTRAINT_NAME 
From INFORMATION_SCHEMA.TABLE_CONSTRAINTS 
Where
INFORMATION_SCHEMA.TABLE_CONSTRAINTS.CONSTRAINT_TYPE = 'FOREIGN KEY'
And INFORMATION_SCHEMA.TABLE_CONSTRAINTS.TABLE_NAME = @TableName
Order By INFORMATION_SCHEMA.TABLE_CONSTRAINTS.CONSTRAINT_NAME
OPEN Fields_Cursor 
FETCH NEXT FROM Fields_Cursor INTO @ConstraintName
While @@FETCH_STATUS = 0
BEGIN
    Set @sql = N'alter table [' + @TableName + '] drop constraint [' + @ConstraintName + ']'
    Exec sp_executesql @sql
FETCH NEXT FROM Fields_Cursor INTO @ConstraintName
End
CLOSE Fields_Cursor
DEALLOCATE Fields_Cursor
";
            await this.SQLCommandAsync(SQLStr, 1800, null);
        }

        public async Task<Boolean> DoesUserDefinedFunctionExistAsync(String FunctionName)
        {
            // The type list covers scalar ('FN'), inline table-valued ('IF') and multi-statement
            // table-valued ('TF') T-SQL functions; CLR functions carry other type codes and are
            // not matched.
            String SQLStr = "SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(@ObjectName) AND type IN ('FN', 'IF', 'TF')";
            SqlCommand SQLCmd = new SqlCommand(SQLStr, this.SQLDBConnection);
            SQLCmd.Parameters.AddWithValue("@ObjectName", FunctionName ?? "");

            var myReader = await SQLCmd.ExecuteReaderAsync();
            if (myReader.HasRows == false)
            {
                myReader.Close();
                return false;
            }
            myReader.Close();
            return true;
        }

        public async Task<Boolean> DoesUniqueConstraintExistAsync(String ConstraintName)
        {
            // 'UQ' matches unique constraints only; a unique index made with CREATE UNIQUE INDEX
            // has no row in sys.objects, so it yields false.
            String SQLStr = "SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(@ObjectName, 'UQ')";
            SqlCommand SQLCmd = new SqlCommand(SQLStr, this.SQLDBConnection);
            SQLCmd.Parameters.AddWithValue("@ObjectName", ConstraintName ?? "");

            var myReader = await SQLCmd.ExecuteReaderAsync();
            if (myReader.HasRows == false)
            {
                myReader.Close();
                return false;
            }
            myReader.Close();
            return true;
        }

        public async Task<Boolean> DoesTriggerExistAsync(String TriggerName)
        {
            // 'TR' restricts the match to triggers listed in sys.objects.
            String SQLStr = "SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(@ObjectName, 'TR')";
            SqlCommand SQLCmd = new SqlCommand(SQLStr, this.SQLDBConnection);
            SQLCmd.Parameters.AddWithValue("@ObjectName", TriggerName ?? "");

            var myReader = await SQLCmd.ExecuteReaderAsync();
            if (myReader.HasRows == false)
            {
                myReader.Close();
                return false;
            }
            myReader.Close();
            return true;
        }

        public DataTable GetTable(String TableName, String[]? ExcludedColumns = null)
        {
            if (ExcludedColumns == null) ExcludedColumns = [];
            // Quotes are doubled because the name sits inside string literals in the batch; the
            // Exec line places it between brackets.
            String SafeTableName = (TableName ?? "").Replace("'", "''");
            String SQLStr = $@"
DECLARE @Names VARCHAR(Max) 
SELECT @Names = COALESCE(@Names + ', ', '') + '[' + COLUMN_NAME + ']'
From INFORMATION_SCHEMA.COLUMNS
Where
TABLE_NAME = '{SafeTableName}' 
And COLUMN_NAME Not In (
	select sys.syscolumns.name
	from sys.sysobjects
	Join sys.syscolumns on sys.sysobjects.id = sys.syscolumns.id
	where
	columnproperty(sys.sysobjects.id, sys.syscolumns.name, 'isIdentity') = 1
	and objectproperty(sys.sysobjects.id, 'isTable') = 1
	And (sys.sysobjects.name = '{SafeTableName}')
	And sys.sysobjects.name In (
		SELECT TABLE_NAME
		FROM INFORMATION_SCHEMA.TABLES
		WHERE 
		(TABLE_TYPE = 'BASE TABLE')
		And (IDENT_SEED(TABLE_NAME) Is Not Null)
		And (Lower(TABLE_NAME) = Lower('{SafeTableName}')) 
	)
)
Order By ORDINAL_POSITION

Exec('Select Top 0 ' + @Names + ' From [{SafeTableName}]')


Select COLUMN_NAME, COLUMN_DEFAULT, DATA_TYPE, CHARACTER_MAXIMUM_LENGTH
From INFORMATION_SCHEMA.COLUMNS
Where
TABLE_NAME = '{SafeTableName}' 
And COLUMN_NAME Not In (
	select sys.syscolumns.name
	from sys.sysobjects
	Join sys.syscolumns on sys.sysobjects.id = sys.syscolumns.id
	where
	columnproperty(sys.sysobjects.id, sys.syscolumns.name, 'isIdentity') = 1
	and objectproperty(sys.sysobjects.id, 'isTable') = 1
	And (sys.sysobjects.name = '{SafeTableName}')
	And sys.sysobjects.name In (
		SELECT TABLE_NAME
		FROM INFORMATION_SCHEMA.TABLES
		WHERE 
		(TABLE_TYPE = 'BASE TABLE')
		And (IDENT_SEED(TABLE_NAME) Is Not Null)
		And (Lower(TABLE_NAME) = Lower('{SafeTableName}')) 
	)
)
Order By ORDINAL_POSITION
";
            SqlCommand SQLCmd = new SqlCommand(SQLStr, this.SQLDBConnection);
            DataSet myDS = new DataSet();
            SqlDataAdapter myDA = new SqlDataAdapter(SQLCmd);
            // Fill runs synchronously and stores the result sets in the order the batch returns
            // them: the empty query in Tables[0] and the metadata in Tables[1].
            myDA.Fill(myDS);
            List<string> dsColumns = new List<string>();
            foreach (DataColumn dr in myDS.Tables[0].Columns)
            {
                // Excluded names are compared ignoring case; the empty branch means a matching
                // column is simply left out of dsColumns.
                if (ExcludedColumns.Contains(dr.ColumnName, StringComparer.OrdinalIgnoreCase))
                {
                }
                else dsColumns.Add(dr.ColumnName);
            }
            // ToTable with the kept names projects only those columns, in that order, and Copy
            // produces an independent table for the caller.
            DataTable DT = myDS.Tables[0].DefaultView.ToTable(false, dsColumns.ToArray()).Copy();
            foreach (DataRow dr in myDS.Tables[1].Rows)
            {
                // Metadata rows for excluded columns are skipped, since DT has no such column and
                // DC would be null.
                if (ExcludedColumns.Contains(dr["COLUMN_NAME"].ToString(), StringComparer.OrdinalIgnoreCase))
                {
                    continue;
                }
                DataColumn DC = DT.Columns[dr["COLUMN_NAME"].ToString()];


                // SQL Server reports a default as its stored expression text wrapped in
                // parentheses, such as ((0)) for a number or ('abc') for a string. Each branch
                // strips that wrapping according to the column's .NET type, and columns of any
                // other type get no default.
                if (dr["COLUMN_DEFAULT"] != DBNull.Value)
                {
                    if (DC.DataType == typeof(Boolean))
                    {
                        Boolean? AssigneDefaultValue = null;
                        // The text is lowered first, so ('False') and ('FALSE') both match. An
                        // unrecognised expression, such as a function call, leaves
                        // AssigneDefaultValue null and no default is set.
                        switch (dr["COLUMN_DEFAULT"].ToString().ToLower())
                        {
                            case "('false')":
                            case "((0))":
                                AssigneDefaultValue = false;
                                break;
                            case "('true')":
                            case "((1))":
                                AssigneDefaultValue = true;
                                break;
                            default:
                                break;
                        }
                        if (AssigneDefaultValue == true) DC.DefaultValue = true;
                        else if (AssigneDefaultValue == false) DC.DefaultValue = false;
                    }
                    else if (DC.DataType == typeof(int))
                    {
                        // A numeric default such as ((42)) is stripped to the text 42; any other
                        // form is assigned to DefaultValue unchanged.
                        if (dr["COLUMN_DEFAULT"].ToString().Contains("(("))
                        {
                            DC.DefaultValue = dr["COLUMN_DEFAULT"].ToString().Replace("((", "").Replace("))", "");
                        }
                        else
                        {
                            DC.DefaultValue = dr["COLUMN_DEFAULT"];
                        }
                    }
                    else if (DC.DataType == typeof(String))
                    {
                        String asd = dr["COLUMN_DEFAULT"].ToString();
                        // Three wrappings are handled: (N'abc') loses three leading and two
                        // trailing characters, ('abc') loses two of each, and anything else, for
                        // example (abc), loses one of each; all three yield abc.
                        if (asd.StartsWith("(N'"))
                        {
                            asd = asd.Remove(0, 3);
                            asd = asd.Remove(asd.Length - 2, 2);
                        }
                        else
                        {
                            if (asd.StartsWith("('"))
                            {
                                asd = asd.Remove(0, 2);
                                asd = asd.Remove(asd.Length - 2, 2);
                            }
                            else
                            {
                                asd = asd.Remove(0, 1);
                                asd = asd.Remove(asd.Length - 1, 1);
                            }
                        }
                        DC.DefaultValue = asd;
                    }
                    else
                    {
                        //Andre datatyper forsøges der ikke at sætte defaultvalues på...
                    }

                }

                // CHARACTER_MAXIMUM_LENGTH is NULL for non-character types and -1 for (max)
                // columns. DataColumn also uses -1 for no limit, so nvarchar(max) stays unlimited
                // while nvarchar(50) gets MaxLength 50.
                if (dr["CHARACTER_MAXIMUM_LENGTH"] != DBNull.Value)
                {
                    if (DC.DataType == typeof(String))
                    {
                        DC.MaxLength = (int)dr["CHARACTER_MAXIMUM_LENGTH"];
                    }
                }

                // SqlClient maps SQL date columns to DateTime, so they are switched to DateOnly
                // here. Changing DataType is allowed only because DT holds no rows yet.
                if (dr["DATA_TYPE"].ToString().Equals("date"))
                {
                    if (DC.DataType == typeof(DateTime))
                    {
                        DC.DataType = typeof(DateOnly);
                    }
                }

            }
            return DT;
        }

        public async Task<String[]> GetTableFieldNamesAsync(String TableName)
        {
            // Matches table_name exactly under the database collation and returns the names in the
            // table's ordinal order.
            String SQLStr = @"
select column_name
from INFORMATION_SCHEMA.COLUMNS
where table_name = @TableName 
order by ordinal_position 
";
            SqlCommand SQLCmd = new SqlCommand(SQLStr, this.SQLDBConnection) { CommandTimeout = this.CommandTimeOut };
            SQLCmd.Parameters.AddWithValue("@TableName", TableName ?? "");
            var myReader = await SQLCmd.ExecuteReaderAsync();

            // No rows means the table is missing or has no visible columns, and that case is
            // reported by throwing rather than by returning an empty array.
            if (myReader.HasRows == false)
            {
                myReader.Close();
                throw new Exception("Error getting table columns from " + TableName);
            }

            List<String> TableFieldNames = new List<String>();
            while (myReader.Read())
            {
                TableFieldNames.Add(myReader["column_name"].ToString()!);
            }
            myReader.Close();
            return TableFieldNames.ToArray();
        }

        public async Task CreateTable<T>(String TableName)
        {
            // Forwards with AddID left false, so no identity column is added.
            await this.CreateTable(typeof(T), TableName);
        }

        public async Task CreateTable(Type type, String TableName, Boolean AddID = false)
        {
            // TablesCreated holds names created earlier, so a repeat call returns at once, even
            // when a different type is passed.
            if (TablesCreated.Contains(TableName))
            {
                return;
            }

            String SQLStr;
            // An existing table with the same name is dropped before the CREATE, so its rows are
            // lost, and the name is inserted as written, without brackets. With AddID, the first
            // column is a non-clustered identity primary key counting from 1.
            SQLStr = $@"
IF EXISTS (SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE (TABLE_NAME = '{TableName}'))
    Drop Table {TableName}

Create Table dbo.{TableName} (
{(AddID == true ? "ID Int Not Null Primary Key NonClustered IDENTITY (1,1)," : "")}
";
            System.Text.StringBuilder ColNames = new System.Text.StringBuilder();
            System.Reflection.PropertyInfo[] properties = type.GetProperties();
            // Two kinds of property become columns: types in the System namespace, such as
            // primitives, String, DateTime, Guid and Nullable<T>, and enums, which become int.
            // Properties of any other type are skipped.
            foreach (System.Reflection.PropertyInfo property in properties)
            {
                int FieldLength = 100;

                UMS.EnumAttributes.DBFieldAttribute DBFieldAttribute = EnumHelper.GetDBFieldAttribute(property);

                // property.PropertyType.Namespace == "System" betyder at disse klasser er fra .Net
                if (property.PropertyType.Namespace == "System" && ((property.PropertyType.IsGenericType == false) || ((property.PropertyType.IsGenericType == true) && (property.PropertyType.GetGenericTypeDefinition() != typeof(List<>) && property.PropertyType.GetGenericTypeDefinition() != typeof(IList<>)))))
                {
                    // A FieldLength of 0 falls back to the 100 default. The not-null flag passed
                    // on is the inverse of AllowNull, so AllowNull false gives true.
                    if (DBFieldAttribute != null)
                    {
                        FieldLength = DBFieldAttribute.FieldLength;
                        if (DBFieldAttribute.FieldLength == int.MaxValue)
                        {
                            FieldLength = -1; //Når man gemmer til SQL med feltet sat til -1, gemmes der som MAX
                        }
                        else if (DBFieldAttribute.FieldLength == 0)
                        {
                            FieldLength = 100;
                        }

                        String FieldName = String.IsNullOrWhiteSpace(DBFieldAttribute.FieldName) ? property.Name : DBFieldAttribute.FieldName;
                        ColNames.AppendLine($"[{FieldName}] {ConvertDotNetTypeToSQLType(property.PropertyType, !DBFieldAttribute.AllowNull, FieldLength, "")},");
                    }
                    else
                    {
                        // Without the attribute, the column takes the property name, a length of
                        // 100 and a false not-null flag.
                        ColNames.AppendLine($"[{property.Name}] {ConvertDotNetTypeToSQLType(property.PropertyType, false, FieldLength, "")},");
                    }
                }
                else if (property.PropertyType.IsEnum == true)
                {
                    // Enum columns always take the property name, ignoring any FieldName. They get
                    // NOT NULL only when an attribute is present with AllowNull false.
                    ColNames.AppendLine($"[{property.Name}] int {(DBFieldAttribute != null && DBFieldAttribute.AllowNull == false ? "not null" : "")},");
                }
            }
            // The column list is closed, and the DROP and CREATE text runs as a single batch.
            SQLStr = SQLStr + ColNames.ToString() + ")\r\n";

            SqlCommand SQLCmd = new SqlCommand(SQLStr, this.SQLDBConnection) { CommandTimeout = this.CommandTimeOut };
            await SQLCmd.ExecuteNonQueryAsync();

            // The name is recorded only after the command succeeds, so a failed CREATE is tried
            // again on the next call.
            TablesCreated.Add(TableName); //Tilføj til listen af oprettede tables
        }

        public async Task CleanUpRemoveLog(UMSPrograms UMSProgram)
        {
            //Metoden sletter log der er ældre end 180 dage

            String TableName = "";
            // Only programs that have a remove-log table map to a name. The others leave TableName
            // empty, and the method returns without touching the database.
            switch (UMSProgram)
            {
                case UMSPrograms.GoogleApps_Drive:
                    TableName = "GoogleApps_DriveRemoveLog";
                    break;
                case UMSPrograms.GoogleApps_Sites:
                    TableName = "GoogleApps_SitesRemoveLog";
                    break;
                case UMSPrograms.GoogleApps_Classroom:
                    TableName = "GoogleApps_ClassroomRemoveLog";
                    break;
                case UMSPrograms.Moodle:
                    TableName = "Moodle_RemoveLog";
                    break;
                case UMSPrograms.Moodle_Cohorts:
                    TableName = "Moodle_CohortsRemoveLog";
                    break;
                case UMSPrograms.Canvas:
                    TableName = "Canvas_RemoveLog";
                    break;
                case UMSPrograms.Office365SharePoint:
                    TableName = "Office365SharePoint_RemoveLog";
                    break;
                case UMSPrograms.Office365OneNoteClassNotebook:
                    TableName = "Office365OneNoteClassNotebook_RemoveLog";
                    break;
                case UMSPrograms.itslearning:
                    TableName = "itslearning_RemoveLog";
                    break;
                case UMSPrograms.Office365Teams:
                    TableName = "Office365Teams_RemoveLog";
                    break;
                case UMSPrograms.MitCollege:
                    break;
                case UMSPrograms.MSSQL:
                    break;
                case UMSPrograms.GoogleApps_SharedDrive:
                    break;
                case UMSPrograms.AzureLearningTools:
                    break;
                case UMSPrograms.MicrosoftGraphAPI:
                    break;
                default:
                    break;
            }

            if (TableName == "")
            {
                return;
            }

            // GetDate() - 180 subtracts 180 days from the server's current time, so a row removed
            // 181 days ago is deleted and one removed 179 days ago is kept.
            String SQLStr = "Delete " + TableName + " Where (WhenRemoved < GetDate() - 180)";
            SqlCommand SQLCmd = new SqlCommand(SQLStr, this.SQLDBConnection) { CommandTimeout = this.CommandTimeOut };
            await SQLCmd.ExecuteNonQueryAsync();
        }

        public async Task<DateTime> GetTableCreatedDate(String TableName)
        {
            // This method opens its own connection rather than using SQLDBConnection, and the
            // using block disposes it on every return path.
            var LocalSQLDBConnection = await this.Connect2SQLServerNoErrorHandlingAsync("");
            String SQLStr;
            SqlCommand SQLCmd;
            SqlDataReader myReader;

            using (LocalSQLDBConnection)
            {
                // The name is matched with LIKE, so % and _ act as wildcards: Canvas_RemoveLog
                // also matches CanvasXRemoveLog. When several tables match, the first row read is
                // returned, in no guaranteed order; no match gives DateTime.MinValue.
                SQLStr = @"
Select create_date 
From sys.tables 
where 
(Name Like @TableName) 
";
                SQLCmd = new SqlCommand(SQLStr, LocalSQLDBConnection) { CommandTimeout = this.CommandTimeOut };
                SQLCmd.Parameters.AddWithValue("@TableName", TableName ?? "");
                using (myReader = await SQLCmd.ExecuteReaderAsync())
                {
                    if (myReader.HasRows == false)
                    {
                        return DateTime.MinValue;
                    }
                    else
                    {
                        myReader.Read();
                        return (DateTime)myReader["create_date"];
                    }
                }
            }
        }
        public async Task<DateTime> GetTemplateMaxLastModifiedDate()
        {
            String SQLStr = "Select Max(LastModified) As MaxLastModified From ConfigurationTable";
            SqlCommand SQLCmd = new SqlCommand(SQLStr, this.SQLDBConnection) { CommandTimeout = this.CommandTimeOut };
            var myReader = await SQLCmd.ExecuteReaderAsync();

            if (myReader.HasRows == false)
            {
                myReader.Close();
                return DateTime.MinValue;
            }

            myReader.Read();
            // MAX returns one row even when the table is empty, with NULL as its value, and that
            // NULL is mapped to DateTime.MinValue like a missing row.
            if (myReader["MaxLastModified"] == DBNull.Value)
            {
                myReader.Close();
                return DateTime.MinValue;
            }
            DateTime MaxLastModified = (DateTime)myReader["MaxLastModified"];
            myReader.Close();

            return MaxLastModified;
        }

        /// <summary>
        /// Builds, but does not run, an INSERT ... SELECT that copies every column present in both
        /// tables and absent from ExcludedColumns. An empty string means a table is missing or no
        /// columns are shared. Example: source (ID, Name, Email), destination (id, Name, Phone) and
        /// ExcludedColumns ["ID"] give Insert Into Dest (Name) Select Name From Source.
        /// </summary>
        public async Task<String> CopyTable(String SourceTableName, String DestinationTableName, List<String> ExcludedColumns, String Where = "")
        {
            if (await this.DoesTableExist(SourceTableName) == false) return "";

            if (await this.DoesTableExist(DestinationTableName) == false) return "";

            String[] SourceTableFieldNames = await this.GetTableFieldNamesAsync(SourceTableName);
            String[] DestinationTableFieldNames = await this.GetTableFieldNamesAsync(DestinationTableName);
            if (SourceTableFieldNames == null) return "";
            if (DestinationTableFieldNames == null) return "";

            for (int i = 0; i < SourceTableFieldNames.Length; i++)
            {
                //Konvertere til lowercase for sikre compare nedenfor
                SourceTableFieldNames[i] = SourceTableFieldNames[i].ToLower();
            }

            // The caller's ExcludedColumns list is lowercased in place, so the caller sees the
            // changed entries after the call.
            for (int i = 0; i < (ExcludedColumns.Count); i++)
            {
                ExcludedColumns[i] = ExcludedColumns[i].ToLower();
            }

            String InsertStr = "";
            // Columns follow the destination's ordinal order and keep the destination's spelling.
            // The same list serves both the INSERT and the SELECT, which relies on the source
            // accepting those spellings, as it does under a case-insensitive collation.
            foreach (String Item in DestinationTableFieldNames)
            {
                if ((SourceTableFieldNames.Contains(Item.ToLower()) == true) & (ExcludedColumns.Contains(Item.ToLower()) == false))
                {
                    InsertStr += ", " + Item;
                }
            }

            if (String.IsNullOrWhiteSpace(InsertStr)) return "";

            // Substring(2) drops the comma and space that were added before the first name.
            InsertStr = InsertStr.Substring(2);
            // The Where text is appended as given, on its own line after the WHERE keyword, so it
            // must be a complete T-SQL condition.
            InsertStr = $@"
Insert Into {DestinationTableName} ({InsertStr})
Select {InsertStr}
From {SourceTableName}
{(String.IsNullOrWhiteSpace(Where) == false ? "Where \r\n" + Where : "")}
";
            return InsertStr;
        }
        public async Task CopyTable_Execute(String SourceTableName, String DestinationTableName, List<String> ExcludedColumns, String Where = "")
        {
            // An empty result from CopyTable means there is nothing to copy, so no command is
            // sent.
            String InsertStr = await this.CopyTable(SourceTableName, DestinationTableName, ExcludedColumns, Where);
            if (String.IsNullOrWhiteSpace(InsertStr)) return;

            SqlCommand SQLCmd = new SqlCommand(InsertStr, this.SQLDBConnection) { CommandTimeout = this.CommandTimeOut };
            await SQLCmd.ExecuteNonQueryAsync();
        }

        /// <summary>
        /// Maps known tables to their key column name, comparing in lowercase so any casing of the
        /// table name matches. Every other table is assumed to use ID.
        /// </summary>
        public String GetTableIDColumn(String TableName)
        {
            switch (TableName.ToLower())
            {
                case "configurationtable":
                    return "Number";
                case "table_databaseinformation":
                    return "Number";
                case "domainaccounts":
                    return "DomainAccounts_ID";
                case "adattributes_howtoupdate_configurationtable":
                    return "ADAttributes_HowToUpdate_ConfigurationTable_ID";
                case "skemabrikkeradminservers":
                    return "SkemaBrikkerAdminServers_ID";
                case "sygehus_systemtype":
                    return "SystemTypeID";
                case "resetpasswordallowed":
                    return "ResetPasswordAllowed_ID";
                case "resetpasswordfor":
                    return "ResetPasswordFor_ID";
                case "resetpasswordcombined":
                    return "ResetPasswordCombined_ID";
                case "disableenablefor":
                    return "DisableEnableFor_ID";
                case "disableenableallowed":
                    return "DisableEnableAllowed_ID";
                case "disableenablecombined":
                    return "DisableEnableCombined_ID";
                case "activitieswebadgroups":
                    return "ActivitiesWebADGroups_ID";
                case "skemabrikkerexchangesettings":
                    return "SkemaBrikkerExchangeSettings_ID";
                case "examsadminservers":
                    return "ExamsAdminServers_ID";
                case "moveuserdirs":
                    return "MoveUserDirsID";
                case "mailaccounts":
                    return "Mail_ID";
                case "languages":
                    return "LCID";
                default:
                    return "ID";
            }
        }
    }
}
