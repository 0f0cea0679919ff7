/*
 * Builds a list of SMS objects, one per recipient, by filling the angle-bracket placeholders of a
 * message template with values from SQL Server and Active Directory. GenerateSMS first reads the
 * sender's row. It then runs one query over Students and its joined tables, filtered by an
 * activity, a username list and an add-on SQL fragment, and repeats that query without the
 * start-date filter when an activity query returns nothing. A placeholder-stripped copy of the
 * template is scanned to learn which directory and database-column placeholders are used, so
 * per-user extras (password generation, directory lookups, a second query for column values) run
 * only when needed. Rows are ordered so each user's rows sit together, and only the first row per
 * user yields messages; with guardian sending on, one message per guardian is made instead. The
 * DomainAccounts member is filled on first need and stays on the instance for later calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.DirectoryServices;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Utilities;
using UMS.Data.Utilities;
using UMS.Common;
using Microsoft.Data.SqlClient;
using System.Collections.Concurrent;

namespace UserManagement
{
    public partial class UserManagement
    {
        /*
        * Generates SMS on basis of Student.SMSCode and database fields.
        * Username, Phone and MobilePhone does not have the prefix.
        * The output is a List<SMS> with the sender, phonenumber and message 
        */

        public async Task<List<SMS>> GenerateSMS(string SenderUsername, string SMSText, string[] UserNames, string Aktivitet, GenerateSMSOptions Options)
        {
            /*
            * Initialize the variables 
            */
            /*
              *************************
              *************************
              Variables for AD  
              *************************
              *************************       
            */
            DirectoryEntry Entry = default(DirectoryEntry);
            // Holds the directory search result for the current user. It is set back to null at
            // the top of each row and after each processed user, so when no entry is available the
            // Email, Office and Description placeholders become empty instead of carrying another
            // user's values.
            SearchResult User = default(SearchResult);
            // One DataSet serves the sender query, the main query and its retry. Its rows are
            // cleared between uses, and Tables[0] is read as the recipient list from the main
            // query onward.
            DataSet TempDataset = new DataSet();
            AD AD_WEB = new AD();
            // Text used for a database-field placeholder when the user has no row in the
            // column-value query.
            string ReplaceWithEmptyString = "";

            /*
              *************************
              *************************
              Variables for current time (no date) 
              *************************
              *************************       
            */
            var now = DateTime.Now;
            TimeSpan timeNow = now.TimeOfDay;
            // Drops fractions of a second, e.g. a time of day of 14:05:09.8 gives a TimeSpan
            // printed as 14:05:09 for <Time>. It is taken once, so every message in the batch
            // shows the same time.
            TimeSpan trimmedTimeNow = new TimeSpan(timeNow.Hours, timeNow.Minutes, timeNow.Seconds);

            /*
              *************************
              *************************
              Variables for parsing variables
              *************************
              *************************       
            */
            bool DBFieldsInStr = false;
            // Variables representing the sender
            string SenderFirstName = "";
            // The sender values stay empty when no sender username is given or no row matches, and
            // the <Sender ...> placeholders then become empty text.
            string SenderLastName = "";
            string SenderFullName = "";
            string SenderMobilePhone = "";

            // Variables for the activity
            string ActivityStartDate = null;
            // Activity values are read from the row only when an activity filter is given; without
            // one, their placeholders are removed from the template before the loop.
            string ActivityEndDate = null;
            string ActivityDescription = null;
            string ActivityShortDescription = null;

            // Variables for the user
            string UserName = null;
            // Per-user values, reset to empty strings at the top of every row before the current
            // row's columns are copied in.
            string UniLogin = null;
            string Afdeling = null;
            string Lokation = null;
            string SSN = null;
            string Name = null;
            string Phone = null;
            string Activity = null;
            string MobilePhone = null;
            string Guardian1MobilePhone = null;
            string Guardian2MobilePhone = null;
            string StartDate = null;
            string EndDate = null;
            string FirstName = null;
            string LastName = null;
            string UPN = null;
            string IDFromAdministrativeSystem = null;
            string BirthDay = null;

            // Variables for checking if any variable is in the message
            bool UPNInStr = false;
            // Flags set while scanning the template for placeholders that need extra work:
            // password generation, directory lookups, and department or location columns. The
            // per-user loop checks them so that work is skipped when the placeholder is absent.
            bool PasswordInStr = false;
            bool EmailInStr = false;
            bool OfficeInStr = false;
            bool DescriptionInStr = false;
            bool AfdelingInStr = false;
            bool LokationInStr = false;
            bool NetBiosNameInStr = false;
            bool DomainInStr = false;

            // Set to some random string inorder to ensure the variable is not empty at the first comparison.
            string UserOldDomain = "DummyStartStr";
            // Starts empty and is assigned only when <NetBiosName> is used and a DirectoryEntry
            // exists.
            string NetBiosName = "";

            // Return variable
            List<SMS> SMSArr = new List<SMS>();

            // A copy of the variable is used in order to ease the string replacement i the loop
            string SMSCode = SMSText;
            // With neither a username list nor an activity, the method returns an empty list
            // before touching the database. This covers a null list or an empty array together
            // with a blank activity. A null list with an activity set, or any non-empty list, goes
            // on to the queries.
            if (UserNames == null && string.IsNullOrWhiteSpace(Aktivitet))
            {
                return SMSArr;
            }
            else if (UserNames != null)
            {
                if (UserNames.Length == 0 && string.IsNullOrWhiteSpace(Aktivitet))
                {
                    return SMSArr;
                }
            }

        /*
          *************************
          *************************
          Connect to DB and run query
          *************************
          *************************       
        */
        using (SqlConnection LocalSQLDBConnection = await Connect2SQLServerNoErrorHandlingAsync(""))
        {
               
                // Get Senders information
                if (!string.IsNullOrWhiteSpace(SenderUsername))
                {
                    // Sender lookup returns at most one row for the sender's StudieNr.
                    // RealMobilePhone is the largest non-empty MobilePhone across all rows with
                    // that StudieNr, so a sender with several rows still gets a number if any of
                    // them has one.
                    string SQLStr2 = $@"
Select Top 1 StudieNr, Fornavne, IsNull(Efternavn, '') as Efternavn
, MobilePhones.MaxMobilePhone As RealMobilePhone

From Students
Join ConfigurationTable On (Students.PrimaryTemplateNumber = ConfigurationTable.Number)

Left Join (
	Select StudieNr As UserName, Max(MobilePhone) As MaxMobilePhone
	From Students
	Where
	MobilePhone Is Not Null
	And MobilePhone <> ''
	Group By StudieNr
) As MobilePhones On MobilePhones.UserName = Students.StudieNr

Where
(StudieNr = @SenderUsername) 
Order by MobilePhone Desc
";
                    // CommandTimeOut is the class-level timeout applied to the sender query, the
                    // main query and its retry; the column-value query further down keeps the
                    // SqlCommand default.
                    SqlCommand SQLCmd2 = new SqlCommand(SQLStr2, LocalSQLDBConnection)
                    {
                        CommandTimeout = CommandTimeOut
                    };
                    // The sender name is passed as a parameter rather than placed into the SQL
                    // text.
                    SQLCmd2.Parameters.AddWithValue("@SenderUsername", SenderUsername);
                    SqlDataAdapter da2 = new SqlDataAdapter(SQLCmd2);
                    da2.Fill(TempDataset);
                    if (TempDataset.Tables[0].Rows.Count > 0)
                    {
                        DataRow Row2 = TempDataset.Tables[0].Rows[0];
                        SenderFirstName = Row2["Fornavne"].ToString();
                        SenderLastName = Row2["Efternavn"].ToString();
                        SenderMobilePhone = Row2["RealMobilePhone"].ToString();
                        // Trimming spaces drops the separator when one part is empty, e.g. a first
                        // name with no last name gives just the first name without a trailing
                        // space.
                        SenderFullName = (SenderFirstName + " " + SenderLastName).Trim(' ');
                    }
                    // Clearing the rows here keeps the sender row out of Tables[0], which the rest
                    // of the method reads as the recipient list.
                    TempDataset.Clear();
                }

                // Main query returning one or more rows per Students entry, with its configuration
                // and password settings. RealEmail per StudieNr prefers a non-blank
                // ActivitiesSMSPhoneNumbers.Email, then WorkMail for UserTypes_ID 0, then
                // PrivateMail for 1, 2 and 3, and otherwise none; Max picks one value when a user
                // has several. The guardian columns and their joins are emitted together only when
                // SendToGuardian is set, so reads of RealGuardian* must stay behind that same
                // flag. Where (1 = 1) lets every later filter, Options.AddOnSQL included, begin
                // with And.
                string SQLStr = $@"
Select ConfigurationTable.*
, Students.*
, PasswordSettings.*

, Emails.Email As RealEmail
, MobilePhones.MaxMobilePhone As RealMobilePhone

{(Options.SendToGuardian ? @"
, Guardian1MobilePhones.MaxGuardian1MobilePhoneNumber As RealGuardian1MobilePhoneNumber
, Guardian2MobilePhones.MaxGuardian2MobilePhoneNumber As RealGuardian2MobilePhoneNumber

, Guardian1Mails.MaxGuardian1Mail As RealGuardian1Mail
, Guardian2Mails.MaxGuardian2Mail As RealGuardian2Mail
" : "")}

From Students
JOIN ConfigurationTable ON Students.TemplateNumber = ConfigurationTable.Number
Left Join PasswordSettings On PasswordSettings.ID = ConfigurationTable.PasswordSettings_ID
Left Join ActivitiesSMSPhoneNumbers ON Students.StudieNr = ActivitiesSMSPhoneNumbers.UserName

Left Join (
	Select StudieNr As UserName, Max(MobilePhone) As MaxMobilePhone
	From Students
	Where
	MobilePhone Is Not Null
	And MobilePhone <> ''
	Group By StudieNr
) As MobilePhones On MobilePhones.UserName = Students.StudieNr

Left Join (
	Select StudieNr As UserName
	, Max(IsNull((Case 
	WHEN IsNull(ActivitiesSMSPhoneNumbers.Email, '') <> '' THEN ActivitiesSMSPhoneNumbers.Email
	When UserTypes_ID = 0 Then Students.WorkMail -- Employees
	When UserTypes_ID In (1, 2, 3) Then Students.PrivateMail -- Students, Multiple Users, Guest Users
	Else Null -- All others
	End), '')) As Email

	From Students
	Left Join ActivitiesSMSPhoneNumbers ON Students.StudieNr = ActivitiesSMSPhoneNumbers.UserName 

	Where
	IsNull((Case 
	WHEN IsNull(ActivitiesSMSPhoneNumbers.Email, '') <> '' THEN ActivitiesSMSPhoneNumbers.Email
	When UserTypes_ID = 0 Then Students.WorkMail -- Employees
	When UserTypes_ID In (1, 2, 3) Then Students.PrivateMail -- Students, Multiple Users, Guest Users
	Else Null -- All others
	End), '') <> ''
	Group By StudieNr
) As Emails On Emails.UserName = Students.StudieNr

{(Options.SendToGuardian ? @"
Left Join (
	Select StudieNr As UserName, Max(Guardian1MobilePhoneNumber) As MaxGuardian1MobilePhoneNumber
	From Students
	Where
	Guardian1MobilePhoneNumber Is Not Null
	And Guardian1MobilePhoneNumber <> ''
	Group By StudieNr
) As Guardian1MobilePhones On Guardian1MobilePhones.UserName = Students.StudieNr

Left Join (
	Select StudieNr As UserName, Max(Guardian2MobilePhoneNumber) As MaxGuardian2MobilePhoneNumber
	From Students
	Where
	Guardian2MobilePhoneNumber Is Not Null
	And Guardian2MobilePhoneNumber <> ''
	Group By StudieNr
) As Guardian2MobilePhones On Guardian2MobilePhones.UserName = Students.StudieNr

Left Join (
	Select StudieNr As UserName, Max(Guardian1Mail) As MaxGuardian1Mail
	From Students
	Where
	Guardian1Mail Is Not Null
	And Guardian1Mail <> ''
	Group By StudieNr
) As Guardian1Mails On Guardian1Mails.UserName = Students.StudieNr

Left Join (
	Select StudieNr As UserName, Max(Guardian2Mail) As MaxGuardian2Mail
	From Students
	Where
	Guardian2Mail Is Not Null
	And Guardian2Mail <> ''
	Group By StudieNr
) As Guardian2Mails On Guardian2Mails.UserName = Students.StudieNr
" : "")}

Where
(1 = 1)
{Options.AddOnSQL}
";

                // Activity filters treat StartDato, SlutDato and Aktiviteter_SlutDato as text
                // converted with style 105 (dd-mm-yyyy). A user is kept when their SlutDato equals
                // the activity's end date, or is today or later (a null SlutDato counts as today).
                // SlutDato must also be null or at most ActivitiesKeepAliveAfterEndStr days in the
                // past. For example, with a value of 7, a SlutDato five days ago passes the last
                // test but passes the one before only if it equals Aktiviteter_SlutDato.
                if (!string.IsNullOrWhiteSpace(Aktivitet))
                {
                    if (!Options.FutureUsers)
                    {
                        // Without FutureUsers, users whose StartDato is after today are excluded.
                        // The retry below removes this exact text again, so the two strings must
                        // stay identical.
                        SQLStr += "And (Convert(Date, StartDato, 105) <= Convert(Date, GetDate()))";
                    }
                    SQLStr += $@"
And ((IsNull(SlutDato, '') = IsNull(Aktiviteter_SlutDato, '')) OR (Convert(Date, IsNull(SlutDato, Format(GetDate(), 'dd-MM-yyyy')), 105) >= Convert(Date, GetDate())))
And ((SlutDato Is Null) Or (Convert(Date, SlutDato, 105) >= DateAdd(Day, -{ActivitiesKeepAliveAfterEndStr}, Convert(Date, GetDate()))))
And (Students.Aktivitet = '{Aktivitet.Replace("'", "''")}') 
";
                }
                if (UserNames != null)
                {
                    if (UserNames.Length > 0)
                    {
                        // We create a query from the usernames provided.
                        UserNames = UserNames.Where(x => x != null).ToArray();
                        // Each username is wrapped in single quotes with inner quotes doubled,
                        // e.g. o'ne becomes 'o''ne', and the list is joined with commas into an IN
                        // clause. Null entries are dropped first.
                        SQLStr += $@"
And (Students.StudieNr In (
{String.Join(", ", UserNames.Select(x => "'" + x.Replace("'", "''") + "' "))})
)
";
                    }
                }

                // Order the result, each user's rows together
                SQLStr += "Order By FullName, Students.StudieNr";

                // Get the mail text and use date time in order to restrict when user mail messages are send.
                SqlCommand SQLCmd = new SqlCommand(SQLStr, LocalSQLDBConnection)
                {
                    CommandTimeout = CommandTimeOut
                };
                // The appended Order By sorts rows by FullName then StudieNr. The loop below
                // relies on a user's rows being adjacent, because it compares each row's StudieNr
                // only with the last processed user.
                SqlDataAdapter da = new SqlDataAdapter(SQLCmd);
                da.Fill(TempDataset);
                // Retry for an activity where nobody has started yet. When the start-date filter
                // leaves no rows, the same query runs again without it, so an activity whose users
                // all start later still gets messages.
                if (!string.IsNullOrWhiteSpace(Aktivitet))
                {
                    if (!Options.FutureUsers)
                    {
                        if (TempDataset.Tables[0].Rows.Count == 0)
                        {
                            TempDataset.Clear();
                            // The clause is removed by exact text match. The command and adapter
                            // are then rebuilt on the new text, and the empty first fill has
                            // already been cleared.
                            SQLStr = SQLStr.Replace("And (Convert(Date, StartDato, 105) <= Convert(Date, GetDate()))", "");
                            SQLCmd = new SqlCommand(SQLStr, LocalSQLDBConnection)
                            {
                                CommandTimeout = CommandTimeOut
                            };
                            da = new SqlDataAdapter(SQLCmd);
                            da.Fill(TempDataset);
                        }
                    }
                }
                // Return SMS without connecting to servers, if no users
                if (TempDataset.Tables[0].Rows.Count == 0)
                {
                    // Returning here skips the template scan, the domain account fetch and any
                    // directory connection when there are no recipients.
                    return SMSArr;
                }



                // Replace Activity Variables with empty string if not activity is set
                if (string.IsNullOrWhiteSpace(Aktivitet))
                {
                    // Without an activity, the activity placeholders are removed from the template
                    // itself, so the scan below never sees them.
                    SMSCode = SMSCode.Replace("<Activity>", "");
                    SMSCode = SMSCode.Replace("<Activity description>", "");
                    SMSCode = SMSCode.Replace("<Activity short description>", "");
                    SMSCode = SMSCode.Replace("<Activity StartDate>", "");
                    SMSCode = SMSCode.Replace("<Activity EndDate>", "");
                }

                // Process SMS one by one
                string SMSCodeDummy = SMSCode;

                // Remove string constants (do this first so that the dynamic ones, are removed if similiar strings)
                if (SMSCodeDummy.Contains("<Username>"))
                {
                    // SMSCodeDummy is a scratch copy used only to detect placeholders. Each known
                    // placeholder is removed once its flag is set, so a result column with the
                    // same name is not later counted as a database field. <Username> has no flag
                    // because the loop replaces it for every processed user.
                    SMSCodeDummy = SMSCodeDummy.Replace("<Username>", "");
                }

                if (SMSCodeDummy.Contains("<Password>"))
                {
                    PasswordInStr = true;
                    SMSCodeDummy = SMSCodeDummy.Replace("<Password>", "");
                }
                if (SMSCodeDummy.Contains("<UPN>"))
                {
                    UPNInStr = true;
                    SMSCodeDummy = SMSCodeDummy.Replace("<UPN>", "");
                }
                if (SMSCodeDummy.Contains("<Email>"))
                {
                    EmailInStr = true;
                    SMSCodeDummy = SMSCodeDummy.Replace("<Email>", "");
                }
                if (SMSCodeDummy.Contains("<Office>"))
                {
                    OfficeInStr = true;
                    SMSCodeDummy = SMSCodeDummy.Replace("<Office>", "");
                }
                if (SMSCodeDummy.Contains("<Description>"))
                {
                    DescriptionInStr = true;
                    SMSCodeDummy = SMSCodeDummy.Replace("<Description>", "");
                }
                if (SMSCodeDummy.Contains("<Department>"))
                {
                    AfdelingInStr = true;
                    SMSCodeDummy = SMSCodeDummy.Replace("<Department>", "");
                }
                if (SMSCodeDummy.Contains("<Location>"))
                {
                    LokationInStr = true;
                    SMSCodeDummy = SMSCodeDummy.Replace("<Location>", "");
                }
                if (SMSCodeDummy.Contains("<NetBiosName>"))
                {
                    NetBiosNameInStr = true;
                    SMSCodeDummy = SMSCodeDummy.Replace("<NetBiosName>", "");
                }
                if (SMSCodeDummy.Contains("<Domain>"))
                {
                    DomainInStr = true;
                    SMSCodeDummy = SMSCodeDummy.Replace("<Domain>", "");
                }

                // DB fields
                List<string> DBFields = new List<string>();
                // Every result column except MobilePhone becomes a database field if its exact
                // name still appears as <ColumnName> in the scratch copy. Its value comes from a
                // separate query and is substituted last in the loop. MobilePhone is skipped
                // because <MobilePhone> is filled from RealMobilePhone. The match is
                // case-sensitive: <CPR> matches a column named CPR, but <cpr> does not.
                foreach (DataColumn Row in TempDataset.Tables[0].Columns)
                {
                    // Make all strings lowercase (similar to ToLower())
                    switch (Row.ColumnName.ToLower())
                    {
                        case "mobilephone":
                            break;
                        default:
                            // Comparing strings A In B such as "<Username> In "Username = <Username>" and only adding the ones
                            // which were in the string.
                            if (SMSCodeDummy.Contains("<" + Row.ColumnName + ">"))
                            {
                                DBFields.Add(Row.ColumnName);
                                SMSCodeDummy = SMSCodeDummy.Replace("<" + Row.ColumnName + ">", ""); // Replace it
                                DBFieldsInStr = true;
                            }
                            break;
                    }
                }

                // Fetch the values of the DB fields used in the message for all the users in one query.
                List<DataRow> DBFieldDataset = new List<DataRow>();
                if (DBFieldsInStr)
                {
                    // Column values for all distinct StudieNr values of the result are fetched in
                    // one grouped query. It takes Min of each used column per user and applies the
                    // same activity filter when one is given. Column names are written into the
                    // SQL as they appear in the result, and rows are keyed by UserName for lookup
                    // in the loop.
                    string sql = $@"
Select StudieNr As UserName
{String.Join("", DBFields.Select(x => ", Min(" + x + ") As " + x + "\r\n").ToArray())}
From Students
Left Join ConfigurationTable ON Students.TemplateNumber = ConfigurationTable.Number
Left Join PasswordSettings On PasswordSettings.ID = ConfigurationTable.PasswordSettings_ID
Where
(Students.StudieNr In ({string.Join(", ", TempDataset.Tables[0].AsEnumerable().Select(x => x["StudieNr"].ToString()).Distinct().ToList().Select(x => "'" + x.Replace("'", "''") + "'"))}))
{(!string.IsNullOrWhiteSpace(Aktivitet) ? "And (Students.Aktivitet = '" + Aktivitet.Replace("'", "''") + "') " : "")}
Group By Students.StudieNr
Order By Students.StudieNr
";
                    using (SqlCommand SQLCmd2 = new SqlCommand(sql, LocalSQLDBConnection))
                    {
                        DataSet DummyTempDataset = new DataSet { };
                        SqlDataAdapter da2 = new SqlDataAdapter(SQLCmd2);
                        da2.Fill(DummyTempDataset);
                        // The rows are kept as a list so each user's row can be found by UserName
                        // further down.
                        DBFieldDataset = DummyTempDataset.Tables[0].AsEnumerable().ToList();
                    }
                }

                // Get domains if Get Confinguration From Active Directory are included
                if (DomainAccounts == null && (EmailInStr || OfficeInStr || DescriptionInStr || UPNInStr || NetBiosNameInStr))
                {
                    // DomainAccounts is fetched only when a placeholder needs the directory and
                    // the member is still null; the list then stays on the instance for later
                    // calls. <Domain> alone does not trigger the fetch, because it reads
                    // FQDNAddUser straight from the row.
                    DomainAccounts = await GetDomainAccounts();
                }

                // Set the old row to define it outside the loop perhaps not necessary but more memory "safe"
                string OldUsername = "";

                // Each row is one Students entry, and a user can have several. Only the first row
                // of each run of equal StudieNr values produces messages.
                foreach (DataRow Row in TempDataset.Tables[0].Rows)
                {
                    // Defined it outside the loop (perhaps not necessary but more memory "safe")
                    User = null;

                    // For more security reset all values to empty strings
                    UserName = "";
                    Name = "";
                    Phone = "";
                    Activity = "";
                    MobilePhone = "";
                    Guardian1MobilePhone = "";
                    Guardian2MobilePhone = "";
                    StartDate = "";
                    EndDate = "";
                    FirstName = "";
                    LastName = "";
                    UPN = "";
                    IDFromAdministrativeSystem = "";
                    BirthDay = "";
                    SSN = "";
                    UniLogin = "";
                    Afdeling = "";
                    Lokation = "";

                    // Insert the values
                    UserName = Row["StudieNr"].ToString();
                    // A row whose StudieNr equals the last processed user's is skipped entirely;
                    // OldUsername is updated at the end of this block.
                    if (OldUsername != UserName)
                    {
                        // The template is restored from SMSCode, so placeholders filled for the
                        // previous user are present again.
                        SMSCodeDummy = SMSCode;

                        // Phones
                        if ((Row["PhoneNumber"] != DBNull.Value) && (!string.IsNullOrWhiteSpace(Row["PhoneNumber"].ToString())))
                        {
                            // Each value is copied only when the column is neither DBNull nor
                            // blank; otherwise the empty default stays.
                            Phone = Row["PhoneNumber"].ToString();
                        }
                        if ((Row["RealMobilePhone"] != DBNull.Value) && (!string.IsNullOrWhiteSpace(Row["RealMobilePhone"].ToString())))
                        {
                            MobilePhone = Row["RealMobilePhone"].ToString();
                        }
                        // Parse the Guardian variable
                        if (Options.SendToGuardian)
                        {
                            // Guardian mobilephone or email cannot be empty
                            if ((Row["RealGuardian1MobilePhoneNumber"] != DBNull.Value) && (!string.IsNullOrWhiteSpace(Row["RealGuardian1MobilePhoneNumber"].ToString())))
                            {
                                // These columns exist in the result only when SendToGuardian is
                                // set, so the same flag guards the reads.
                                Guardian1MobilePhone = Row["RealGuardian1MobilePhoneNumber"].ToString();
                            }
                            if ((Row["RealGuardian2MobilePhoneNumber"] != DBNull.Value) && (!string.IsNullOrWhiteSpace(Row["RealGuardian2MobilePhoneNumber"].ToString())))
                            {
                                Guardian2MobilePhone = Row["RealGuardian2MobilePhoneNumber"].ToString();
                            }
                        }


                        // Dates
                        if ((Row["StartDato"] != DBNull.Value) && (!string.IsNullOrWhiteSpace(Row["StartDato"].ToString())))
                        {
                            StartDate = Row["StartDato"].ToString();
                        }
                        if ((Row["SlutDato"] != DBNull.Value) && (!string.IsNullOrWhiteSpace(Row["SlutDato"].ToString())))
                        {
                            EndDate = Row["SlutDato"].ToString();
                        }


                        // Name and DB fields
                        if ((Row["EfterNavn"] != DBNull.Value) && (!string.IsNullOrWhiteSpace(Row["EfterNavn"].ToString())))
                        {
                            LastName = Row["EfterNavn"].ToString();
                        }

                        if ((Row["IDFromAdministrativeSystem"] != DBNull.Value) && (!string.IsNullOrWhiteSpace(Row["IDFromAdministrativeSystem"].ToString())))
                        {
                            IDFromAdministrativeSystem = Row["IDFromAdministrativeSystem"].ToString();
                        }
                        if ((Row["Fullname"] != DBNull.Value) && (!string.IsNullOrWhiteSpace(Row["Fullname"].ToString())))
                        {
                            Name = Row["Fullname"].ToString();
                        }
                        if ((Row["ForNavne"] != DBNull.Value) && (!string.IsNullOrWhiteSpace(Row["ForNavne"].ToString())))
                        {
                            FirstName = Row["ForNavne"].ToString();
                        }
                        if ((Row["BirthDay"] != DBNull.Value) && (!string.IsNullOrWhiteSpace(Row["BirthDay"].ToString())))
                        {
                            BirthDay = Row["BirthDay"].ToString();
                        }
                        if ((Row["CPR"] != DBNull.Value) && (!string.IsNullOrWhiteSpace(Row["CPR"].ToString())))
                        {
                            SSN = Row["CPR"].ToString();
                        }
                        if ((Row["UniLogin"] != DBNull.Value) && (!string.IsNullOrWhiteSpace(Row["UniLogin"].ToString())))
                        {
                            UniLogin = Row["UniLogin"].ToString();
                        }


                        // Replace the user variables
                        SMSCodeDummy = SMSCodeDummy.Replace("<Username>", UserName);
                        // Plain row values are replaced unconditionally, and a placeholder absent
                        // from the template is a no-op. <Date> uses the current culture's short
                        // date format at the moment each user is processed, while <Time> uses the
                        // time fixed before the queries.
                        SMSCodeDummy = SMSCodeDummy.Replace("<Phone>", Phone);
                        SMSCodeDummy = SMSCodeDummy.Replace("<MobilePhone>", MobilePhone);
                        SMSCodeDummy = SMSCodeDummy.Replace("<StartDate>", StartDate);
                        SMSCodeDummy = SMSCodeDummy.Replace("<EndDate>", EndDate);
                        SMSCodeDummy = SMSCodeDummy.Replace("<Last name>", LastName);
                        SMSCodeDummy = SMSCodeDummy.Replace("<IDFromAdministrativeSystem>", IDFromAdministrativeSystem);
                        SMSCodeDummy = SMSCodeDummy.Replace("<Date>", (DateTime.Now).Date.ToShortDateString());
                        SMSCodeDummy = SMSCodeDummy.Replace("<Time>", trimmedTimeNow.ToString());
                        SMSCodeDummy = SMSCodeDummy.Replace("<Name>", Name);
                        SMSCodeDummy = SMSCodeDummy.Replace("<First name>", FirstName);
                        SMSCodeDummy = SMSCodeDummy.Replace("<BirthDay>", BirthDay);
                        SMSCodeDummy = SMSCodeDummy.Replace("<SSN>", SSN);
                        SMSCodeDummy = SMSCodeDummy.Replace("<UniLogin>", UniLogin);

                        // Activity
                        if (!string.IsNullOrWhiteSpace(Aktivitet))
                        {
                            // Values come from the Aktivitet, ActivityDescription,
                            // Kort_Betegnelse, Aktiviteter_StartDato and Aktiviteter_SlutDato
                            // columns. String.Replace with a null new value deletes the match, so
                            // an activity value that was never assigned removes its placeholder.
                            if ((Row["Aktivitet"] != DBNull.Value) && (!string.IsNullOrWhiteSpace(Row["Aktivitet"].ToString())))
                            {
                                Activity = Row["Aktivitet"].ToString();
                            }
                            if ((Row["ActivityDescription"] != DBNull.Value) && (!string.IsNullOrWhiteSpace(Row["ActivityDescription"].ToString())))
                            {
                                ActivityDescription = Row["ActivityDescription"].ToString();
                            }
                            if ((Row["Kort_Betegnelse"] != DBNull.Value) && (!string.IsNullOrWhiteSpace(Row["Kort_Betegnelse"].ToString())))
                            {
                                ActivityShortDescription = Row["Kort_Betegnelse"].ToString();
                            }
                            if ((Row["Aktiviteter_StartDato"] != DBNull.Value) && (!string.IsNullOrWhiteSpace(Row["Aktiviteter_StartDato"].ToString())))
                            {
                                ActivityStartDate = Row["Aktiviteter_StartDato"].ToString();
                            }
                            if ((Row["Aktiviteter_SlutDato"] != DBNull.Value) && (!string.IsNullOrWhiteSpace(Row["Aktiviteter_SlutDato"].ToString())))
                            {
                                ActivityEndDate = Row["Aktiviteter_SlutDato"].ToString();
                            }
                            SMSCodeDummy = SMSCodeDummy.Replace("<Activity>", Activity);
                            SMSCodeDummy = SMSCodeDummy.Replace("<Activity description>", ActivityDescription);
                            SMSCodeDummy = SMSCodeDummy.Replace("<Activity short description>", ActivityShortDescription);
                            SMSCodeDummy = SMSCodeDummy.Replace("<Activity StartDate>", ActivityStartDate);
                            SMSCodeDummy = SMSCodeDummy.Replace("<Activity EndDate>", ActivityEndDate);
                        }
                        else
                        {
                            SMSCodeDummy = SMSCodeDummy.Replace("<Activity>", "");
                            SMSCodeDummy = SMSCodeDummy.Replace("<Activity description>", "");
                            SMSCodeDummy = SMSCodeDummy.Replace("<Activity short description>", "");
                            SMSCodeDummy = SMSCodeDummy.Replace("<Activity StartDate>", "");
                            SMSCodeDummy = SMSCodeDummy.Replace("<Activity EndDate>", "");
                        }

                        // Sender 
                        SMSCodeDummy = SMSCodeDummy.Replace("<Sender Username>", SenderUsername);
                        // The sender values were read before the main query and are the same for
                        // every recipient. An empty or null value removes its placeholder.
                        SMSCodeDummy = SMSCodeDummy.Replace("<Sender First name>", SenderFirstName);
                        SMSCodeDummy = SMSCodeDummy.Replace("<Sender Last name>", SenderLastName);
                        SMSCodeDummy = SMSCodeDummy.Replace("<Sender Name>", SenderFullName);
                        SMSCodeDummy = SMSCodeDummy.Replace("<Sender MobilePhone>", SenderMobilePhone);



                        // Password
                        if (PasswordInStr)
                        {
                            // A password is requested per user, one name at a time, and only when
                            // <Password> is in the template. The value of the first returned pair
                            // is used, so an empty result makes First throw.
                            List<KeyValuePair<string, string>> PasswordLst = await GeneratePassword
                                (new List<String>() { UserName }, false);

                            SMSCodeDummy = SMSCodeDummy.Replace("<Password>", PasswordLst.First().Value);
                        }

                        // Department
                        if (AfdelingInStr)
                        {
                            if ((Row["AfdelingsNavn"] != DBNull.Value) && (!string.IsNullOrWhiteSpace(Row["AfdelingsNavn"].ToString())))
                            {
                                // Department and location come from the AfdelingsNavn and Lokation
                                // columns and are read only when their placeholder was found in
                                // the template.
                                Afdeling = Row["AfdelingsNavn"].ToString();
                            }
                            SMSCodeDummy = SMSCodeDummy.Replace("<Department>", Afdeling);
                        }


                        // Location
                        if (LokationInStr)
                        {
                            if (Row["Lokation"] != DBNull.Value && !string.IsNullOrWhiteSpace(Row["Lokation"].ToString()))
                            {
                                Lokation = Row["Lokation"].ToString();
                            }
                            SMSCodeDummy = SMSCodeDummy.Replace("<Location>", Lokation);
                        }

                        // Check if any variables which are related to Active Directory are in the message
                        if (EmailInStr || OfficeInStr || DescriptionInStr || UPNInStr || NetBiosNameInStr)
                        {
                            // A DirectoryEntry is built only when the row's non-blank FQDNAddUser
                            // differs from UserOldDomain, so consecutive users in one domain share
                            // the entry. UserOldDomain's non-empty start value makes the first
                            // real domain count as a change. Credentials come from the
                            // DomainAccounts item whose Domain matches FQDNAddUser ignoring case,
                            // and First throws if none matches. A blank FQDNAddUser keeps the
                            // previous entry.
                            if (Row["FQDNAddUser"] != DBNull.Value && !string.IsNullOrWhiteSpace(Row["FQDNAddUser"].ToString()) && UserOldDomain != Row["FQDNAddUser"].ToString())
                            {
                                DomainAccount LocalServiceAccount = DomainAccounts.First(x => x.Domain.Equals(Row["FQDNAddUser"].ToString(), StringComparison.OrdinalIgnoreCase));

                                // The LDAP path is the domain name itself, and the login is the
                                // domain, a backslash, then the account's Username.
                                Entry = new DirectoryEntry("LDAP://" + LocalServiceAccount.Domain, LocalServiceAccount.Domain + "\\" + LocalServiceAccount.Username, LocalServiceAccount.Password);

                                UserOldDomain = Row["FQDNAddUser"].ToString();
                            }
                        }
                        // Domain
                        if (DomainInStr)
                        {
                            // A DBNull FQDNAddUser becomes an empty string through ToString.
                            SMSCodeDummy = SMSCodeDummy.Replace("<Domain>", Row["FQDNAddUser"].ToString());
                        }

                        // Get ad user
                        if (EmailInStr || OfficeInStr || DescriptionInStr || UPNInStr)
                        {
                            // Without an entry, User stays null. The Email, Office and Description
                            // placeholders then become empty, while UPN falls back to the database
                            // further down.
                            if(Entry != null)
                            {
                                User = AD_WEB.GetUserInfoNew(UserName, Entry);
                            }
                        }
                        // Email
                        if (EmailInStr)
                        {
                            if (User == null)
                            {
                                SMSCodeDummy = SMSCodeDummy.Replace("<Email>", "");
                            }
                            else
                            {
                                string Dummy = "";
                                // Only the first value of a multi-valued property is used; a
                                // property with no values gives an empty string.
                                if (User.Properties["mail"].Count > 0)
                                {
                                    Dummy = User.Properties["mail"][0].ToString();
                                }
                                SMSCodeDummy = SMSCodeDummy.Replace("<Email>", Dummy);
                            }
                        }
                        // Office
                        if (OfficeInStr)
                        {
                            if (User == null)
                            {
                                SMSCodeDummy = SMSCodeDummy.Replace("<Office>", "");
                            }
                            else
                            {
                                string Dummy = "";
                                if (User.Properties["physicalDeliveryOfficeName"].Count > 0)
                                {
                                    Dummy = User.Properties["physicalDeliveryOfficeName"][0].ToString();
                                }
                                SMSCodeDummy = SMSCodeDummy.Replace("<Office>", Dummy);
                            }
                        }
                        // Description
                        if (DescriptionInStr)
                        {
                            if (User == null)
                            {
                                SMSCodeDummy = SMSCodeDummy.Replace("<Description>", "");
                            }
                            else
                            {
                                string Dummy = "";
                                if (User.Properties["Description"].Count > 0)
                                {
                                    Dummy = User.Properties["Description"][0].ToString();
                                }
                                SMSCodeDummy = SMSCodeDummy.Replace("<Description>", Dummy);
                            }
                        }

                        // UPN
                        if (UPNInStr)
                        {
                            // UPN is taken from the directory when present. Otherwise UPN stays
                            // empty and the placeholder is left for the database fallback after
                            // the NetBIOS step.
                            if (User != null && User.Properties["userPrincipalName"].Count > 0)
                            {
                                UPN = User.Properties["userPrincipalName"][0].ToString();
                                SMSCodeDummy = SMSCodeDummy.Replace("<UPN>", UPN);
                            }
                        }

                        // NetBiosName
                        if (NetBiosNameInStr)
                        {
                            if (Entry!= null)
                            {
                                // GetNetBiosName is given the entry's LDAP path together with the
                                // entry.
                                NetBiosName = AD_WEB.GetNetBiosName(Entry.Path, Entry);
                            }
                        }

                        // Replace in SMS if it exist, otherwise replace with empty string
                        if (NetBiosNameInStr)
                        {
                            SMSCodeDummy = SMSCodeDummy.Replace("<NetBiosName>", NetBiosName);
                        }

                        if (UPNInStr)
                        {
                            // UPN fallback: when the directory gave no UPN, the stored
                            // userPrincipalName attribute is read with GetADAttributeFromDB. A
                            // null result yields an empty UPN, so <UPN> is removed rather than
                            // left in the text.
                            if (string.IsNullOrWhiteSpace(UPN))
                            {
                                AD_Attribute LocalGetADAttributeFromDB = await GetADAttributeFromDB(UserName, "userPrincipalName", "User");
                                if (LocalGetADAttributeFromDB == null)
                                {
                                    UPN = "";
                                }
                                else
                                {
                                    UPN = LocalGetADAttributeFromDB.Value;
                                }
                                SMSCodeDummy = SMSCodeDummy.Replace("<UPN>", UPN);
                            }
                        }

                        // Replace DB fields
                        if (DBFieldsInStr)
                        {
                            // The user's row in the column-value result is found by UserName,
                            // ignoring case. A DBNull value becomes empty text, and a user without
                            // a row gets ReplaceWithEmptyString for every field. This runs after
                            // all named placeholders, so any placeholder already filled above is
                            // no longer present here.
                            DataRow ds = DBFieldDataset.Find(x => x["UserName"].ToString().Equals(UserName, StringComparison.OrdinalIgnoreCase));
                            foreach (string i in DBFields)
                            {
                                if (ds != null)
                                {
                                    string value = ds[i] != DBNull.Value ? ds[i].ToString() : "";
                                    if (value != null)
                                    {
                                        SMSCodeDummy = SMSCodeDummy.Replace("<" + i + ">", value);
                                        continue;
                                    }
                                }
                                SMSCodeDummy = SMSCodeDummy.Replace("<" + i + ">", ReplaceWithEmptyString);
                            }
                        }

                        // Add SMS class
                        if (!string.IsNullOrWhiteSpace(SMSCodeDummy))
                        {
                            // A message that is empty or whitespace after substitution yields no
                            // SMS. With SendToGuardian, up to two SMS are made, one per guardian
                            // with a non-blank phone or mail, and the user's own phone and
                            // RealEmail are not used.
                            if (Options.SendToGuardian)
                            {
                                if ((Row["RealGuardian1MobilePhoneNumber"] != DBNull.Value && !string.IsNullOrWhiteSpace(Row["RealGuardian1MobilePhoneNumber"].ToString())) || (Row["RealGuardian1Mail"] != DBNull.Value && !string.IsNullOrWhiteSpace(Row["RealGuardian1Mail"].ToString())))
                                {
                                    SMS NewSMS = new SMS();
                                    // PhoneNumber is set only when IsNumeric accepts the number
                                    // with '+' and spaces removed, e.g. '+45 12 34' is tested as
                                    // '451234'. A guardian with only a mail still gets an SMS
                                    // carrying that mail.
                                    if (IsNumeric(Guardian1MobilePhone.Replace("+", "").Replace(" ", "")))
                                    {
                                        NewSMS.PhoneNumber = Guardian1MobilePhone;
                                    }
                                    NewSMS.EMail = (Row["RealGuardian1Mail"] == DBNull.Value) ? "" : Row["RealGuardian1Mail"].ToString();
                                    NewSMS.Domain = Row["FQDNAddUser"].ToString();
                                    NewSMS.Username = UserName;
                                    // The message is cut to Options.MaxLength characters: with
                                    // 160, a 200-character text keeps its first 160, while a
                                    // 90-character text is kept whole.
                                    NewSMS.Message = SMSCodeDummy.Substring(0, Options.MaxLength > SMSCodeDummy.Length ? SMSCodeDummy.Length : Options.MaxLength);
                                    // NeverReceiveSMS is unboxed directly, so the column must hold
                                    // a non-null bit value or the cast throws.
                                    NewSMS.NeverReceiveSMS = (bool)Row["NeverReceiveSMS"];

                                    // Add to SMS array
                                    SMSArr.Add(NewSMS);
                                }
                                // The second guardian follows the same rules, with the guardian 2
                                // phone and mail columns.
                                if ((Row["RealGuardian2MobilePhoneNumber"] != DBNull.Value && !string.IsNullOrWhiteSpace(Row["RealGuardian2MobilePhoneNumber"].ToString())) || (Row["RealGuardian2Mail"] != DBNull.Value && !string.IsNullOrWhiteSpace(Row["RealGuardian2Mail"].ToString())))
                                {
                                    SMS NewSMS = new SMS();
                                    if (IsNumeric(Guardian2MobilePhone.Replace("+", "").Replace(" ", "")))
                                    {
                                        NewSMS.PhoneNumber = Guardian2MobilePhone;
                                    }
                                    NewSMS.EMail = (Row["RealGuardian2Mail"] == DBNull.Value) ? "" : Row["RealGuardian2Mail"].ToString();
                                    NewSMS.Domain = Row["FQDNAddUser"].ToString();
                                    NewSMS.Username = UserName;
                                    NewSMS.Message = SMSCodeDummy.Substring(0, Options.MaxLength > SMSCodeDummy.Length ? SMSCodeDummy.Length : Options.MaxLength);
                                    NewSMS.NeverReceiveSMS = (bool)Row["NeverReceiveSMS"];

                                    // Add to SMS array
                                    SMSArr.Add(NewSMS);
                                }
                            }
                            else
                            {
                                // Just create one SMS
                                SMS NewSMS = new SMS();
                                // Without guardian sending, one SMS per user goes to the user's
                                // RealMobilePhone, with RealEmail and the row's domain alongside.
                                if (IsNumeric(MobilePhone.Replace("+", "").Replace(" ", "")))
                                {
                                    NewSMS.PhoneNumber = MobilePhone;
                                }
                                NewSMS.EMail = Row["RealEmail"].ToString();
                                NewSMS.Domain = Row["FQDNAddUser"].ToString();
                                NewSMS.Username = UserName;
                                NewSMS.Message = SMSCodeDummy.Substring(0, Options.MaxLength > SMSCodeDummy.Length ? SMSCodeDummy.Length : Options.MaxLength);
                                NewSMS.NeverReceiveSMS = (bool)Row["NeverReceiveSMS"];

                                // Add to SMS array
                                SMSArr.Add(NewSMS);
                            }
                        }
                        // Recording the processed user makes later rows with the same StudieNr
                        // skip this block. Clearing User keeps this user's directory result from
                        // carrying into the next row.
                        OldUsername = UserName;
                        User = null;
                    }
                }
            }

            // Return Value
            return SMSArr;
        }
    }
}
