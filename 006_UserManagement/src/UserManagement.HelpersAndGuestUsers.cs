/*
 * Holds helper routines of the UserManagement class: string checks and conversions (numeric tests,
 * XML escaping, XmlSerializer round trips, mail validation, diacritic removal, phone-number
 * normalisation) and operations that move data. PerformSQL and PerformSQLAsync bulk-copy a
 * DataTable into a SQL Server table, matching columns by case-insensitive name, logging start,
 * stop and errors, and clearing the rows after a successful write. GetLudusData writes connection
 * settings to a temporary JSON file, runs an external program with the decrypted password and that
 * file's path, then deletes the file. The remaining methods merge per-user contact data read from
 * Students and copy active guest users and their templates into the live or the import tables. The
 * methods share class members such as SQLDBConnection, CommandTimeOut, CountryCode and Path.
 */
using Microsoft.Data.SqlClient;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using UMS.Common;

namespace UserManagement
{
    // The UserManagement class
    public partial class UserManagement
    {
        /// <summary>
        /// Returns true for text that double.TryParse accepts with NumberStyles.Any under the
        /// invariant culture (for example "1,000", "1e3" or text with surrounding spaces), for hex
        /// digits after a 0x or &amp;H prefix that fit in a long, and also for "true" or "false" in
        /// any casing. Null, empty or whitespace input gives false.
        /// </summary>
        public bool IsNumeric(string expression)
        {
            if (string.IsNullOrWhiteSpace(expression))
            {
                return false;
            }
            else if (double.TryParse(expression, NumberStyles.Any, CultureInfo.InvariantCulture, out _))
            {
                return true;
            }
            else if (expression?.StartsWith("0x", StringComparison.OrdinalIgnoreCase) == true)
            {
                // Only the part after the prefix is parsed and it must be hex digits only. "0x"
                // alone, or 17 hex digits (beyond the range of a long), fails here and falls
                // through to the bool check.
                if (long.TryParse(
                    expression.AsSpan("0x".Length),
                    NumberStyles.AllowHexSpecifier,
                    CultureInfo.InvariantCulture,
                    out _))
                {
                    return true;
                }
            }
            else if (expression?.StartsWith("&H", StringComparison.OrdinalIgnoreCase) == true)
            {
                if (long.TryParse(
                    expression.AsSpan("&H".Length),
                    NumberStyles.AllowHexSpecifier,
                    CultureInfo.InvariantCulture,
                    out _))
                {
                    return true;
                }
            }

            // Reached whenever no earlier branch returned, including after a failed hex prefix.
            // bool.TryParse ignores case and surrounding whitespace.
            if (bool.TryParse(expression, out _))
            {
                return true;
            }
            else
            {
                return false;
            }
        }


        public bool OnlyDigits(string input)
        {
            // Unlike IsNumeric, this accepts only runs of digits, with no sign, separator or
            // decimal point. \d also matches decimal digits from other scripts, and $ lets one
            // trailing newline through. A null input makes Regex.IsMatch throw
            // ArgumentNullException.
            return System.Text.RegularExpressions.Regex.IsMatch(input, @"^\d+$");
        }



        /// <summary>
        /// Uses total hours, so spans longer than a day keep counting instead of wrapping, while
        /// minutes and seconds are taken modulo 60 and the casts cut off fractions. Example: 1 day
        /// 2 h 5 min 9.8 s gives TotalHours 26.09 → 26, TotalMinutes 1565.16 → 1565 % 60 = 5, and
        /// TotalSeconds 93909.8 → 93909 % 60 = 9, so the result is "26:05:09". An end time before
        /// the start time gives negative parts.
        /// </summary>
        public string GetElapsedTime(DateTime StartTime, DateTime EndTime)
        {
            TimeSpan Elapsed = EndTime.Subtract(StartTime);

            // Format and display the TimeSpan value.
            string ElapsedTime = string.Format("{0:00}:{1:00}:{2:00}", (int)Elapsed.TotalHours, (int)Elapsed.TotalMinutes % 60, (int)Elapsed.TotalSeconds % 60);
            return ElapsedTime;
        }

        public string ConvertString2XML(string Str)
        {
            // Ampersands are escaped first. Escaping them later would also hit the & of the
            // entities added below, so "<" would end up as "&amp;lt;".
            Str = Str.Replace("&", "&amp;");
            Str = Str.Replace("\"", "&quot;");
            Str = Str.Replace("'", "&apos;");
            Str = Str.Replace("<", "&lt;");
            Str = Str.Replace(">", "&gt;");
            return Str;
        }

        public string ConvertXML2String(string XMLStr)
        {
            // Works in the reverse order of ConvertString2XML. &amp; is decoded last, so
            // "&amp;lt;" becomes "&lt;" and not "<". Only these five named entities are handled;
            // numeric character references are left as they are.
            XMLStr = XMLStr.Replace("&quot;", "\"");
            XMLStr = XMLStr.Replace("&apos;", "'");
            XMLStr = XMLStr.Replace("&lt;", "<");
            XMLStr = XMLStr.Replace("&gt;", ">");
            XMLStr = XMLStr.Replace("&amp;", "&");
            return XMLStr;
        }

        /// <summary>
        /// Serializes any object with XmlSerializer through an XmlWriter into a memory buffer,
        /// decodes the bytes with the writer's encoding, and re-parses them with XElement. The
        /// string returned is the reformatted root element with no XML declaration. Settings may be
        /// null. When Settings is given and uses one of the three Unicode encodings, its Encoding
        /// property is replaced, and the caller sees that change on the object it passed.
        /// </summary>
        public string ConvertObjectToXmlString(object objectToConvert, XmlWriterSettings Settings, bool RemoveXmlSerializerNamespaces)
        {
            string LocalStr = "";

            using (MemoryStream memoryStream = new())
            {
                XmlSerializer xmlSerializer = new(objectToConvert.GetType());

                // The default gives indented output with no declaration. On .NET Core and later,
                // Encoding.Default is UTF-8, so this default also takes the UTF-8 branch below.
                if (Settings == null)
                {
                    Settings = new XmlWriterSettings()
                    {
                        Indent = true,
                        Encoding = System.Text.Encoding.Default,
                        OmitXmlDeclaration = true
                    };
                }

                // Comparing by EncodingName catches these encodings whatever their byte-order-mark
                // setting, and the replacements emit no preamble. The buffer therefore holds only
                // the markup bytes, and the decoded string starts at the first tag.
                if (Settings.Encoding.EncodingName == System.Text.Encoding.UTF8.EncodingName)
                {
                    Settings.Encoding = new System.Text.UTF8Encoding(false);
                }
                else if (Settings.Encoding.EncodingName == System.Text.Encoding.UTF32.EncodingName)
                {
                    Settings.Encoding = new System.Text.UTF32Encoding(false, false);
                }
                else if (Settings.Encoding.EncodingName == System.Text.Encoding.Unicode.EncodingName)
                {
                    Settings.Encoding = new System.Text.UnicodeEncoding(false, false);
                }

                XmlWriter xmlTextWriter = XmlWriter.Create(memoryStream, Settings);

                if (RemoveXmlSerializerNamespaces)
                {
                    // Mapping an empty prefix to an empty namespace stops XmlSerializer from
                    // adding its default xsi and xsd namespace declarations to the root element.
                    XmlSerializerNamespaces EmptyNamespaces = new();
                    EmptyNamespaces.Add("", "");
                    xmlSerializer.Serialize(xmlTextWriter, objectToConvert, EmptyNamespaces);

                }
                else
                {
                    xmlSerializer.Serialize(xmlTextWriter, objectToConvert);
                }

                // GetBuffer returns the stream's whole internal array, which can be longer than
                // the data written, so only Length bytes are decoded.
                string SerializedData = Settings.Encoding.GetString(memoryStream.GetBuffer(), 0, (int)memoryStream.Length).Trim();

                // The parse-and-print round trip through XElement drops any declaration the
                // settings allowed and re-indents the element through XElement.ToString.
                XElement XMLElement = new(XElement.Parse(SerializedData));

                LocalStr = XMLElement.ToString();
            }

            return LocalStr;
        }

        /// <summary>
        /// A shorter variant that uses default writer settings and a StringWriter. The XElement
        /// round trip drops the declaration, which would name UTF-16 because that is the
        /// StringWriter's encoding. XmlSerializer's default namespace attributes stay on the root
        /// element.
        /// </summary>
        public string ConvertObjectToXmlString(object objectToConvert)
        {
            XmlSerializer xmlSerializer = new(objectToConvert.GetType());
            StringWriter stringWriter = new();
            XmlWriter xmlTextWriter = XmlWriter.Create(stringWriter);
            xmlSerializer.Serialize(xmlTextWriter, objectToConvert);
            XElement XMLElement = new(XElement.Parse(stringWriter.ToString()));
            return XMLElement.ToString();
        }

        /// <summary>
        /// ObjectType is used only for its runtime type, so any instance of the target class serves
        /// as a template, and the caller must cast the result. LoadXml throws XmlException on text
        /// that is not well-formed before deserialization starts. The text is then turned into
        /// UTF-8 bytes and read back through a StreamReader.
        /// </summary>
        public object ConvertToClass(string XMLStr, object ObjectType)
        {
            XmlDocument doc = new();
            XmlSerializer xmlSerialiser = new(ObjectType.GetType());
            doc.LoadXml(XMLStr);

            MemoryStream memStream = new(System.Text.Encoding.UTF8.GetBytes(XMLStr));
            StreamReader reader = new(memStream);
            object Rowsout = (object)xmlSerialiser.Deserialize(reader);

            return Rowsout;
        }

        /// <summary>
        /// Local part: alphanumeric runs separated by single -, . or _ characters. Domain: labels
        /// made of alphanumeric runs joined by single hyphens, each followed by a dot. Top-level
        /// part: 2 to 4 alphanumerics. \A and \z anchor the pattern to the whole string.
        /// </summary>
        [System.Text.RegularExpressions.GeneratedRegex("\\A[a-zA-Z0-9]+([-._][a-zA-Z0-9]+)*@([a-zA-Z0-9]+(-[a-zA-Z0-9]+)*\\.)+[a-zA-Z0-9]{2,4}\\z")]
        private static partial System.Text.RegularExpressions.Regex MyRegexMail1();

        /// <summary>
        /// Lookaheads that only limit lengths: 1–64 characters before the @, 4–64 after it, and
        /// 6–100 characters in total.
        /// </summary>
        [System.Text.RegularExpressions.GeneratedRegex("^(?=.{1,64}@.{4,64}$)(?=.{6,100}$).*")]
        private static partial System.Text.RegularExpressions.Regex MyRegexMail2();

        public static bool CheckIfMailAdressIsValid(string mailadress)
        {
            bool valid = MyRegexMail1().IsMatch(mailadress) && MyRegexMail2().IsMatch(mailadress);
            return valid; ;
        }

        /// <summary>
        /// Decomposing to FormD splits a letter like "é" into "e" plus a combining accent. That
        /// accent is a NonSpacingMark, so it is dropped, and the rest is recomposed to FormC, which
        /// turns "café" into "cafe". Letters that do not decompose, such as "ø" or "æ", are kept.
        /// Enumerating runes keeps surrogate pairs together.
        /// </summary>
        public string RemoveDiacritics(string text)
        {
            string formD = text.Normalize(NormalizationForm.FormD);
            StringBuilder sb = new();

            foreach (Rune rune in formD.EnumerateRunes())
            {
                UnicodeCategory unicodeCategory = Rune.GetUnicodeCategory(rune);
                if (unicodeCategory != UnicodeCategory.NonSpacingMark)
                {
                    sb.Append(rune);
                }
            }

            return sb.ToString().Normalize(NormalizationForm.FormC);
        }

        /// <summary>
        /// Normalises a phone number against the class's CountryCode and LocalNumberLength. Example
        /// with CountryCode "45" and length 8: "+45 12345678" loses its spaces and "+", giving
        /// "4512345678". That is 10 characters and starts with "45", so the result is "12345678".
        /// </summary>
        public string SMSStripLocalCountryCode(string SenderNumber, bool AddCountryCode)
        {
            bool Specified = false;

            SenderNumber = SenderNumber.Replace(" ", "");
            string NewSenderNumber = SenderNumber;

            // A leading + or 00 both mark an international number and are removed. The flag
            // remembers that one of them was present.
            if (NewSenderNumber.Substring(0, 1) == "+")
            {
                Specified = true;
                NewSenderNumber = NewSenderNumber.Substring(1);

            }
            else
            {
                if (NewSenderNumber.Substring(0, 2) == "00")
                {
                    NewSenderNumber = NewSenderNumber.Substring(2);
                    Specified = true;
                }
            }

            // Only a number exactly as long as country code plus local number that also starts
            // with the country code loses that code. A number of the same length with a different
            // prefix returns the space-stripped input, still carrying any + or 00, and
            // AddCountryCode is ignored on this path.
            if (NewSenderNumber.Length == (CountryCode.Length + LocalNumberLength))
            {
                if (NewSenderNumber.Substring(0, CountryCode.Length) == CountryCode)
                {
                    SenderNumber = NewSenderNumber.Substring(CountryCode.Length);
                }
            }
            else
            {
                // Numbers of any other length come back without their + or 00. If one was present
                // and AddCountryCode is set, "00" is put back. With the values above, "+46
                // 123456789" becomes "46123456789" (11 characters), which is returned as
                // "0046123456789".
                SenderNumber = NewSenderNumber;

                if (Specified && AddCountryCode)
                {
                    SenderNumber = "00" + SenderNumber;
                }
            }

            return SenderNumber;
        }

        /// <summary>
        /// Returns lowest length of the strings in block compare
        /// To be used when comparing the first part of strings
        /// </summary>
        public int LowestLength(int length1, string str2)
        {
            // Same result as Math.Min(length1, str2.Length): LowestLength(10, "abc") returns 3 and
            // LowestLength(2, "abc") returns 2.
            int lowestlength;

            if (length1 > str2.Length)
            {
                lowestlength = str2.Length;
            }
            else
            {
                lowestlength = length1;
            }

            return lowestlength;

        }

        /// <summary>
        /// Performs bulk insert on the SQL Database and waits until it is done
        /// </summary>
        /// <param name="resultTable">The DataTable</param>
        /// <param name="DBTableName">Name of the table in MS SQL</param>
        /// <param name="TableFieldNames">Fieldnames in the MS SQL - Table</param>
        public void PerformSQL(DataTable resultTable, string DBTableName, string[] TableFieldNames, string AddOnLogLine = "")
        {
            // Blocks the caller until the async version finishes. Running it through Task.Run
            // means its continuations do not need the caller's synchronization context.
            // GetAwaiter().GetResult() rethrows the original exception rather than an
            // AggregateException.
            Task.Run(async () =>
            {
                await PerformSQLAsync(resultTable, DBTableName, TableFieldNames, AddOnLogLine);
            }).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Performs bulk insert on the SQL Database using Bulk Copy
        /// </summary>
        /// <param name="resultTable">The DataTable</param>
        /// <param name="DBTableName">Name of the table in MS SQL</param>
        /// <param name="TableFieldNames">Fieldnames in the MS SQL - Table</param>
        public async Task PerformSQLAsync(DataTable resultTable, string DBTableName, string[] TableFieldNames = null, string AddOnLogLine = "")
        {
            // Only do it if there is data to be written
            if (resultTable.Rows.Count == 0)
            {
                // In this case nothing is logged and no database connection is opened.
                return;
            }

            await Write2LogFileAsync("Insert start - " + DBTableName + (string.IsNullOrWhiteSpace(AddOnLogLine) ? "" : " - " + AddOnLogLine), "", false);

            if (TableFieldNames == null)
            {
                // When no list is given, the destination's column names are looked up, so each
                // DataTable column can be matched below.
                TableFieldNames = await GetTableFieldNamesAsync(DBTableName);
            }

            // Answer - to find performance -> https://stackoverflow.com/questions/17505664/c-sharp-sqlbulkcopy-is-very-slow-on-some-tables
            Stopwatch stopWatch = new();
            stopWatch.Start();

            // TableLock holds a bulk update lock on the destination table for the whole copy,
            // which keeps other writers out while it runs.
            SqlBulkCopyOptions Options = SqlBulkCopyOptions.TableLock;

            // GenerateConnectionString("") supplies the connection string for the bulk copy's own
            // connection, which is separate from SQLDBConnection.
            using (SqlBulkCopy bulkCopy = new(GenerateConnectionString(""), Options))
            {
                // Rows go to the server in batches of MaxSQLRows. A value of 0 sends all rows as a
                // single batch.
                bulkCopy.BatchSize = MaxSQLRows;

                // Set the name of the table
                bulkCopy.DestinationTableName = DBTableName;
                bulkCopy.BulkCopyTimeout = CommandTimeOut;

                // Begin mapping between the columns in SQL Table and DataTable used
                foreach (DataColumn mapping in resultTable.Columns)
                {
                    // Find the column in the SQL Table
                    var Fieldname = TableFieldNames.FirstOrDefault(x => x.Equals(mapping.ColumnName, StringComparison.OrdinalIgnoreCase));

                    // Columns are matched by name, ignoring case, and the destination's spelling
                    // is used. A single DataTable column missing from the target list aborts the
                    // whole insert before any row is sent. Target columns that no DataTable column
                    // maps to are left out of the copy.
                    if (string.IsNullOrWhiteSpace(Fieldname))
                    {
                        throw new Exception("Column not found = " + mapping.ColumnName);
                    }
                    else
                    {
                        bulkCopy.ColumnMappings.Add(mapping.ColumnName, Fieldname);
                    }
                }

                // Write to Database
                try
                {
                    // The DataTable to be written into the Database Server
                    await bulkCopy.WriteToServerAsync(resultTable);
                }
                catch (SqlException sqlex)
                {
                    // Each server error is logged on its own line, then the original exception is
                    // rethrown. The stop log line and the clearing of rows below are then skipped,
                    // so the rows stay in the DataTable.
                    foreach (SqlError myError in sqlex.Errors)
                    {
                        await Write2LogFileAsync("(" + GetActualAsyncMethodName("PerformSQLAsync") + ") Error", myError.Message, true);
                    }
                    throw;
                }
            }

            // The format below uses the TimeSpan's Hours component, so a run longer than 24 hours
            // shows only the hours left over after whole days, unlike GetElapsedTime, which uses
            // TotalHours.
            stopWatch.Stop();
            // Get the elapsed time as a TimeSpan value.
            TimeSpan ts = stopWatch.Elapsed;

            // Format and display the TimeSpan value.
            string elapsedTime = string.Format("{0:00}:{1:00}:{2:00}", ts.Hours, ts.Minutes, ts.Seconds);

            // After this log line the rows are cleared, keeping the columns, so the same DataTable
            // can be filled for the next batch.
            await Write2LogFileAsync("Insert stop - " + DBTableName + (string.IsNullOrWhiteSpace(AddOnLogLine) ? "" : " - " + AddOnLogLine) + " = " + elapsedTime, "", false);

            // Clears the rows of the DataTable
            resultTable.Rows.Clear();

        }



        /// <summary>
        /// Does the registry work at most once per instance. The flag is set only after the value
        /// has been written, so if CreateSubKey or SetValue throws, it stays false and the next
        /// call tries again. Writing under HKEY_LOCAL_MACHINE needs administrative rights.
        /// CreateSubKey opens the key if it already exists, and Driver is overwritten with a DLL
        /// path that Path is prepended to without a separator.
        /// </summary>
        public void CreateSybaseRegistryKey()
        {
            if (SybaseRegistryCreated)
            {
                // Already created
                return;
            }

            RegistryKey NewKey = Microsoft.Win32.Registry.LocalMachine.CreateSubKey("SOFTWARE\\ODBC\\ODBCINST.INI\\dalleFen SQL Anywhere");
            NewKey.SetValue("Driver", Path + "dbodbc17.dll");

            NewKey.Close();

            SybaseRegistryCreated = true;
        }

        /// <summary>
        /// Writes every connection setting except the password to a new JSON file in the temp
        /// folder and returns its path. The caller must delete the file.
        /// </summary>
        private string GetLudusDataCreateFile(UMSPrograms UMSProgram, DataRow Settings, bool WriteBulk, string SQLStr, string TableName, Dictionary<string, string> ExtraInfo, string AddOnLogLine)
        {
            // Generate Unique filename
            var TempFileName = System.IO.Path.GetTempFileName();
            // GetTempFileName creates an empty .tmp file with a unique name. The .txt name next to
            // it reuses that name, and the .tmp file is then deleted. System.IO.Path is written
            // out in full because Path here refers to the class's own member.
            var FileName = System.IO.Path.ChangeExtension(TempFileName, "txt");
            File.Delete(TempFileName);

            // The password is not part of these settings; GetLudusData passes it as a separate
            // command-line argument.
            ConnectionStringBuilder ConnectionSettings = new()
            {
                Charset = "iso_1",
                PrefetchRows = FetchRowCount,
                ConnectionTimeout = ConnectionTimeOut,
                RetryConnectionTimeout = 3,
                WriteBulk = WriteBulk,
                SQLCommand = SQLStr,
                TableName = TableName,
                UMSProgram = UMSProgram,
                ExtraInfo = ExtraInfo,
                AddOnLogLine = AddOnLogLine
            };

            // Host and DatabaseName according to the program or the administrative system
            switch (UMSProgram)
            {
                // Host is "server:port" built from the row, so Server "db01" with PortNumber
                // "5000" gives "db01:5000". Programs not listed in this switch leave Host,
                // DatabaseName and UserID unset in the file.
                case UMSPrograms.UMS:
                    ConnectionSettings.Host = Settings["Server"].ToString() + ":" + Settings["PortNumber"].ToString();
                    ConnectionSettings.DatabaseName = Settings["DatabaseName"].ToString();
                    ConnectionSettings.UserID = Settings["UserName"].ToString();
                    break;
                // Both of these programs read the AdminServers_ columns of the settings row.
                case UMSPrograms.LMSSyncReceiver:
                case UMSPrograms.AdminServers:
                    ConnectionSettings.Host = Settings["AdminServers_Server"].ToString() + ":" + Settings["AdminServers_PortNumber"].ToString();
                    ConnectionSettings.DatabaseName = Settings["AdminServers_DatabaseName"].ToString();
                    ConnectionSettings.UserID = Settings["AdminServers_Username"].ToString();
                    break;
            }

            // Write parameters to datafile
            var JsonString = System.Text.Json.JsonSerializer.Serialize(ConnectionSettings);
            // WriteAllText creates the file, or overwrites it if it already exists.
            File.WriteAllText(FileName, JsonString);

            return FileName;
        }


        /// <summary>
        /// The external program receives the decrypted password as its first argument and the
        /// settings file path as its second.
        /// </summary>
        public void GetLudusData(UMSPrograms UMSProgram, DataRow Settings, bool WriteBulk, string Password, string SQLStr, string TableName = "", Dictionary<string, string> ExtraInfo = null, string AddOnLogLine = "")
        {
            // Create ParameterFile
            string FileName = GetLudusDataCreateFile(UMSProgram, Settings, WriteBulk, SQLStr, TableName, ExtraInfo, AddOnLogLine);

            // Make arguments list, using decrypted password
            List<string> arguments = new() { GetDecryptedValue(Password), FileName };
            // The program is started from the Net8 folder under Path. The file is deleted after
            // this call returns.
            RunProgramWithOutputToLog(Path + "Net8", "GetLudusData.exe", arguments);

            // Delete datafile
            File.Delete(FileName);
        }

        /// <summary>
        /// Reads contact data for one user type, optionally narrowed to one user name or to the
        /// user lists of a receiving program, and merges the several rows a user may have into one
        /// record per user name, in name order.
        /// </summary>
        public async Task<List<StudentsTable_Info>> GetAllUsersInformationFromStudentsTable(UserTypes UserType, UMSPrograms SystemType, string UserName = "")
        {
            var AllUsersInformationFromStudentsTableList = new List<StudentsTable_Info>();

            // UserType's numeric value is written into the query text; only UserName is passed as
            // a parameter.
            string SQLStr = $@"
Select Distinct StudieNr As UserName, IsNull(Fornavne, '') As FirstName, IsNull(Efternavn, '') As LastName
, IsNull(City, '') As City, IsNull(PostNummer, '') As PostalCode, IsNull(Sted, '') As Area, IsNull(Adresse, '') As Street
, IsNull(PhoneNumber, '') As PhoneNumber, IsNull(MobilePhone, '') As MobilePhone, IsNull(InternalPhone, '') As InternalPhone
, IsNull(BirthDay, '') As BirthDay
, IsNull(AlternateEmail, '') As AlternateEmail, IsNull(PrivateMail, '') As PrivateMail, IsNull(WorkMail, '') As WorkMail

From Students

Where
(UserTypes_ID = {Convert.ToInt32(UserType)}) 
";

            if (!string.IsNullOrEmpty(UserName))
            {
                SQLStr += "And (StudieNr = @UserName) \r\n";
            }

            // For the two receiver programs listed, teachers and students are limited to that
            // program's teacher or learner table. Other programs and other user types add no extra
            // filter.
            switch (SystemType)
            {
                case UMSPrograms.CanvasSyncReceiver:  // Moodle System
                    switch (UserType)
                    {
                        case UserTypes.Teacher:
                            SQLStr += $"And (StudieNr In (Select UserName From Moodle_Teachers)) \r\n";
                            break;
                        case UserTypes.Student:
                            SQLStr += $"And (StudieNr In (Select UserName From Moodle_Learners)) \r\n";
                            break;
                    }
                    break;

                case UMSPrograms.itslearningSyncReceiver:
                    switch (UserType)
                    {
                        case UserTypes.Teacher:
                            SQLStr += $"And (StudieNr In (Select UserName From itslearning_Teachers)) \r\n";
                            break;
                        case UserTypes.Student:
                            SQLStr += $"And (StudieNr In (Select UserName From itslearning_Learners)) \r\n";
                            break;
                    }
                    break;
            }

            // Ordering by user name puts each user's rows next to each other, which is what lets
            // the loop below merge them.
            SQLStr += "Order By StudieNr \r\n";

            var SQLCmd = new SqlCommand(SQLStr, SQLDBConnection) { CommandTimeout = CommandTimeOut };

            if (!string.IsNullOrEmpty(UserName))
            {
                SQLCmd.Parameters.AddWithValue("@UserName", UserName);
            }

            SqlDataReader myReader = await SQLCmd.ExecuteReaderAsync();

            string OldUserName = "";
            StudentsTable_Info NewInfo = null;
            string NewUserName;

            while (myReader.Read())
            {
                NewUserName = myReader["UserName"].ToString();

                // A change of user name starts a new record, after the previous one has been added
                // to the list. Rows with an empty name that come before the first named row are
                // skipped through the null check below. Later rows with an empty name are merged
                // into the current user.
                if (NewUserName != OldUserName && !string.IsNullOrEmpty(NewUserName))
                {
                    if (!string.IsNullOrEmpty(OldUserName))
                    {
                        AllUsersInformationFromStudentsTableList.Add(NewInfo);
                    }
                    NewInfo = new()
                    {
                        UserName = NewUserName
                    };
                    OldUserName = NewUserName;
                }
                if (NewInfo == null)
                {
                    continue;
                }

                // For each field, the first non-empty value found across the user's rows is kept,
                // trimmed, and later rows only fill fields still empty. Example: rows (FirstName
                // "X", LastName "") and ("Y", "Z") give FirstName "X" and LastName "Z".
                if (string.IsNullOrEmpty(NewInfo.FirstName) && myReader["FirstName"].ToString() != "")
                {
                    NewInfo.FirstName = myReader["FirstName"].ToString().Trim();
                }

                if (string.IsNullOrEmpty(NewInfo.LastName) && myReader["LastName"].ToString() != "")
                {
                    NewInfo.LastName = myReader["LastName"].ToString().Trim();
                }

                // City, PostalCode, Area, Street
                if (string.IsNullOrEmpty(NewInfo.City) && myReader["City"].ToString() != "")
                {
                    NewInfo.City = myReader["City"].ToString().Trim();
                }
                if (string.IsNullOrEmpty(NewInfo.PostalCode) && myReader["PostalCode"].ToString() != "")
                {
                    NewInfo.PostalCode = myReader["PostalCode"].ToString().Trim();
                }
                if (string.IsNullOrEmpty(NewInfo.Area) && myReader["Area"].ToString() != "")
                {
                    NewInfo.Area = myReader["Area"].ToString().Trim();
                }
                if (string.IsNullOrEmpty(NewInfo.Street) && myReader["Street"].ToString() != "")
                {
                    NewInfo.Street = myReader["Street"].ToString().Trim();
                }

                // PhoneNumber, MobilePhone, InternalPhone
                if (string.IsNullOrEmpty(NewInfo.PhoneNumber) && myReader["PhoneNumber"].ToString() != "")
                {
                    NewInfo.PhoneNumber = myReader["PhoneNumber"].ToString().Trim();
                }
                if (string.IsNullOrEmpty(NewInfo.MobilePhone) && myReader["MobilePhone"].ToString() != "")
                {
                    NewInfo.MobilePhone = myReader["MobilePhone"].ToString().Trim();
                }
                if (string.IsNullOrEmpty(NewInfo.InternalPhone) && myReader["InternalPhone"].ToString() != "")
                {
                    NewInfo.InternalPhone = myReader["InternalPhone"].ToString().Trim();
                }

                // AlternateEmail, PrivateMail, WorkMail
                if (string.IsNullOrEmpty(NewInfo.AlternateEmail) && myReader["AlternateEmail"].ToString() != "")
                {
                    NewInfo.AlternateEmail = myReader["AlternateEmail"].ToString().Trim();
                }
                if (string.IsNullOrEmpty(NewInfo.PrivateMail) && myReader["PrivateMail"].ToString() != "")
                {
                    NewInfo.PrivateMail = myReader["PrivateMail"].ToString().Trim();
                }
                if (string.IsNullOrEmpty(NewInfo.WorkMail) && myReader["WorkMail"].ToString() != "")
                {
                    NewInfo.WorkMail = myReader["WorkMail"].ToString().Trim();
                }

            }

            // The loop adds a record only when the next user starts, so the last record is added
            // here. When no rows come back, the list is empty.
            if (!string.IsNullOrEmpty(OldUserName))
            {
                AllUsersInformationFromStudentsTableList.Add(NewInfo);
            }

            myReader.Close();

            return AllUsersInformationFromStudentsTableList;

        }
        /// <summary>
        /// Copies active guest users into the student table as "Add" records with user type 3. An
        /// active guest has an end date of today or later in the office timezone, or no end date,
        /// and a non-empty user name. Template data comes from ConfigurationTable and the first
        /// phone number from ActivitiesSMSPhoneNumbers. User names already stored with type 3 are
        /// skipped. Each guest template not yet present is then added to the activity table and the
        /// web activity table. Dates are written as dd-MM-yyyy text.
        /// </summary>
        public async Task CopyGuestUsersToTables(bool CopyToImportFromDB, SqlConnection LocalSQLDBConnection = null)
        {
            string Students;
            string Table_Aktivitet;
            string Table_Aktivitet_Web;

            // Picks the import table set or the live table set; the same SQL runs against either
            // one.
            if (CopyToImportFromDB)
            {
                Students = "ImportFromDB";
                Table_Aktivitet = "ImportFromDB_Aktivitet";
                Table_Aktivitet_Web = "ImportFromDB_Aktivitet_Web";
            }
            else
            {
                Students = "Students";
                Table_Aktivitet = "Table_Aktivitet";
                Table_Aktivitet_Web = "Table_Aktivitet_Web";
            }

            // Make sure the date is correct in the office timezone
            string SQLStr = $@"
Declare @GetDate As DateTime = SWITCHOFFSET(Convert(DatetimeOffset, GetUTCDate()), @TimeZoneOffset)

-- Insert into {Students}
Insert Into {Students} (Template, PrimaryTemplate, TemplateNumber, PrimaryTemplateNumber, UserTypes_ID, Action, StudieNr, Fornavne, Efternavn, FullName, CPR
, AktivitetsID, Aktivitet, Kort_Betegnelse, StartDato, SlutDato, Aktiviteter_StartDato, Aktiviteter_SlutDato, InitialPassword, AdminSystems_ID, AdminSystem, UserType, RecordType
, IDFromAdministrativeSystem, UMS_IDFromAdministrativeSystem, CompanyName, PrivateMail, WorkPhoneNumber, Guardian1Name, Remarks, UserDomain, MobilePhone)
Select Template, Template As PrimaryTemplate, ConfigurationTable.Number As TemplateNumber, ConfigurationTable.Number As PrimaryTemplateNumber, 3 As UserTypes_ID
, 'Add' As Action, UserName As StudieNr, FirstName As Fornavne, LastName As Efternavn, RTrim(LTrim((FirstName + ' ' + LastName))) As Fullname, UserName As CPR, Template As AktivitetsID, Template As Aktivitet, Template As Kort_Betegnelse
, Format(StartDato, 'dd-MM-yyyy') As StartDato, Format(EndDato, 'dd-MM-yyyy') As SlutDato, Format(StartDato, 'dd-MM-yyyy') As Aktiviteter_StartDato, Format(EndDato, 'dd-MM-yyyy') As Aktiviteter_SlutDato
, InitialPassword, 31 As AdminSystems_ID, 'Guest Users' As AdminSystem, 'Guest Users' As UserType, 'Guest Users' As RecordType, UserName As IDFromAdministrativeSystem, UserName As UMS_IDFromAdministrativeSystem, CompanyName, MailAddress
, (Select TOP 1 PhoneNumber From ActivitiesSMSPhoneNumbers where UserName = GuestUsers.UserName) As PhoneNumber
, ContactPerson, Remarks, ConfigurationTable.FQDNAddUser
, (Select TOP 1 PhoneNumber From ActivitiesSMSPhoneNumbers where UserName = GuestUsers.UserName) As MobilePhone
From GuestUsers
Join ConfigurationTable On (GuestUsers.ConfigurationTable_ID = ConfigurationTable.Number)
Where
(UserName Not In (Select Distinct StudieNr From {Students} Where (StudieNr = UserName) And (UserTypes_ID = 3)))
And ((GuestUsers.EndDato >= Convert(Date, @GetDate)) Or (GuestUsers.EndDato Is Null))
And (UserName <> '')

-- Insert into {Table_Aktivitet}
Insert Into {Table_Aktivitet} (ActivityID, AKTIVITET, Kort_Betegnelse, Semester, Betegnelse, Template, ActivityDomain, ADRunTemplate)
Select Distinct Template As ActivityID, Template As Aktivitet, Template As Kort_Betegnelse, '' As Semester, Template As Betegnelse, Template, ConfigurationTable.FQDNAddUser As ActivityDomain, Template As ADRunTemplate
From GuestUsers
Join ConfigurationTable On (GuestUsers.ConfigurationTable_ID = ConfigurationTable.Number)
Where
(Template Not In (Select Distinct AKTIVITET From {Table_Aktivitet} Where (AKTIVITET = Template)))
And ((GuestUsers.EndDato >= Convert(Date, @GetDate)) Or (GuestUsers.EndDato Is Null))
And (UserName <> '')

-- Insert into {Table_Aktivitet_Web}
Insert Into {Table_Aktivitet_Web} (ActivityID, AKTIVITET, AccessGroup)
Select Distinct Template As ActivityID, Template As Aktivitet, '' As AccessGroup
From GuestUsers
Join ConfigurationTable On (GuestUsers.ConfigurationTable_ID = ConfigurationTable.Number)
Where
(Template Not In (Select Distinct AKTIVITET From {Table_Aktivitet_Web} Where (AKTIVITET = Template)))
And ((GuestUsers.EndDato >= Convert(Date, @GetDate)) Or (GuestUsers.EndDato Is Null))
And (UserName <> '')
";

            // All three inserts run in one batch, on the connection given or on SQLDBConnection
            // when none is passed. Insert columns are filled by position, not by alias, so
            // MailAddress goes into PrivateMail, the first phone number into WorkPhoneNumber and
            // MobilePhone, ContactPerson into Guardian1Name and FQDNAddUser into UserDomain.
            var SQLCmd = new SqlCommand(SQLStr, LocalSQLDBConnection ?? SQLDBConnection) { CommandTimeout = CommandTimeOut };
            // SWITCHOFFSET applies this offset to the UTC time, so @GetDate holds the office's
            // local time and Convert(Date, @GetDate) its local date for the end-date checks.
            SQLCmd.Parameters.AddWithValue("@TimeZoneOffset", TimeZoneOffsetString ?? "");
            await SQLCmd.ExecuteNonQueryAsync();
        }
    }

}
