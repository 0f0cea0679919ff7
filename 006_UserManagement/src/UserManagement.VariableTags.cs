/*
 * Merges a text template with per-user data from SQL Server, the directory, picture files,
 * generated passwords and any extra database columns, and returns the result as HTML, or as
 * ';'-separated text for CSV export. It first reads the user rows and records which tags the
 * template uses. It then cuts out any <Labels Rows= Columns=> block, which becomes a grid of cells
 * with a page break after each full page, or any <List Rows=> block, which repeats once per user.
 * Without such a block, one copy of the template is produced per user. The row loop builds each
 * piece in the shared MergeLetterState.HTMLCodeDummy and appends finished pieces to HTMLCodeAll;
 * whole-run counters are filled in at the end.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Data;
using System.Data.Common;
using Microsoft.Data.SqlClient;
using System.Threading.Tasks;
using System.Text;
using System.Text.RegularExpressions;
using System.Linq;

using System.IO;
using UMS;
using UMS.Common;
using Utilities;
using Graph.API;
using SortOrder = UMS.Common.SortOrder;

namespace UserManagement
{
    public partial class UserManagement
    {
#pragma warning disable CS1998
        /// <summary>
        /// Selects users either by SLI_ID alone or by Aktivitet, UserNames and Options.AddOnSQL,
        /// and returns their concatenated output. It returns "" for a blank template, and also when
        /// no user is found unless ReturnLetterIfUserNotFound is set. CanBeUsedOnUserType keeps
        /// every type at 0, only Employee at 1, and Student, Employee_Private and Employee_External
        /// at 2. ShowSSN and ShowEmployeeSSN decide whether the SSN is shown and also whether some
        /// passwords are shown.
        /// </summary>
        public async Task<String> ReplaceVariablesTags(String inputString, String[] UserNames, String SLI_ID, String Aktivitet, Boolean FutureUsers, Boolean CSVExport, Boolean ShowSSN, Boolean ShowEmployeeSSN, String ServerURL, SortOrder Sort, Boolean IncludePageBreaks, int CanBeUsedOnUserType, MergeLetterOptions Options)
        {
            // State is handed to every UserRowContext made in the loop, so the context helpers and
            // this method edit the same HTMLCodeDummy and UserName.
            MergeLetterState State = new MergeLetterState();
            DataSet TempDataset = new DataSet();
            AD AD_WEB = new AD();
            DateTime DateTimeNow = DateTime.Now;
            TimeSpan timeNow = DateTimeNow.TimeOfDay;
            // Fractions of a second are dropped so <Time> prints as hours, minutes and seconds,
            // e.g. 14:05:09.123 prints as 14:05:09; every user gets this one value.
            TimeSpan trimmedTimeNow = new TimeSpan(timeNow.Hours, timeNow.Minutes, timeNow.Seconds);

            // ReplaceWithEmptyString is what a tag becomes when its value is blank. In CSV export
            // it is ";", so a blank field still writes a separator.
            State.ReplaceWithEmptyString = "";
            if (CSVExport == true)
                State.ReplaceWithEmptyString = ";";

            State.UserName = "";
            // Each ...InStr flag records whether the template uses a tag, so directory, picture
            // and password work runs only for tags that occur.
            Boolean PasswordInStr = false;
            State.HTMLCodeFind = null;
            Boolean PasswordAsterisksInStr = false;
            Boolean UPNInStr = false;
            Boolean HomeDriveLetterInStr = false;
            Boolean HomeFolderPathInStr = false;
            Boolean EmailInStr = false;
            Boolean ProfilePathInStr = false;
            Boolean TableInStr = false;
            Boolean ListInStr = false;
            Boolean OfficeInStr = false;
            Boolean DescriptionInStr = false;
            Boolean PictureInStr = false;
            Boolean PictureSmallInStr = false;
            Boolean PictureMediumInStr = false;
            Boolean PictureLargeInStr = false;
            Boolean AfdelingInStr = false;
            Boolean LokationInStr = false;
            Boolean NetBiosNameInStr = false;
            Boolean DBFieldsInStr = false;
            Boolean ShowPassword = false;
            Boolean AddFirstChar2Path = false;
            Boolean AddLastChar2Path = false;
            // UserOldDomain is the domain of the current DirectoryEntry. Its start text only has
            // to differ from the first row's FQDNAddUser so that this row builds an entry.
            String UserOldDomain = "DummyStartStr";
            String NetBiosName = "";
            // ListRowsCounter counts users on the current list page against ListRows; the list
            // strings are filled from the <List> block when one exists.
            int ListRowsCounter = 0;
            int ListRows = 1;
            String ListStr = "";
            String ListStrBefore = "";
            String ListStrAfter = "";

            // TableRowsCounter and TableColumnsCounter give the position of the next label cell in
            // a page of TableRows by TableColumns.
            int TableRowsCounter = 0;
            int TableColumnsCounter = 0;
            int TableRows = 1;
            int TableColumns = 1;
            int TableColumnWidtInPercent = 100;
            int TableWidtInPercent = 100;
            String TableStr = "";
            String TableParams = "";
            DirectoryEntry Entry = null;
            // OldUsername is the last user whose output went into HTMLCodeAll. OldTableUsername is
            // the last user handled in the inner loop, so adjacent rows with the same StudieNr are
            // handled once.
            String OldUsername = "";
            String OldTableUsername = "";
            // RowCounter and RowCount count handled users over the whole run. PageRowCounter and
            // PageRowCount count them on the current page and are reset at each label or list page
            // break.
            int RowCounter = 0;
            int RowCount = 0;
            int PageRowCounter = 0;
            int PageRowCount = 0;

            using SqlConnection LocalSQLDBConnection = await Connect2SQLServerNoErrorHandlingAsync("");

            // One trailing '/' is removed because ServerURL is later put in front of the picture
            // paths returned by GetImage.
            if (ServerURL != null)
                if (ServerURL.EndsWith("/") == true)
                    ServerURL = ServerURL.Substring(0, ServerURL.Length - 1);

            if (string.IsNullOrWhiteSpace(inputString))
                return "";

            String HTMLCode = inputString;

            if (string.IsNullOrWhiteSpace(HTMLCode))
                return "";

            // HTMLCodeFind is a copy of the whole template used only by the early returns after
            // the queries. Those returns get <Date> and <Time> filled and have recognised column
            // tags removed.
            State.HTMLCodeFind = HTMLCode;

            if (string.IsNullOrWhiteSpace(SLI_ID) == false)
            {
                // With SLI_ID a single StudieNr is read through its PrimaryTemplateNumber and
                // bound as a parameter. Options.AddOnSQL is added as SQL text after the Where
                // clause.
                String SQLStr = $@"
Select ConfigurationTable.*
, Students.*
, PasswordSettings.*
From Students 
Join ConfigurationTable On (ConfigurationTable.Number = Students.PrimaryTemplateNumber)
Left Join PasswordSettings On PasswordSettings.ID = ConfigurationTable.PasswordSettings_ID
Where
(Students.StudieNr = @SLI_ID)
{Options.AddOnSQL}
";
                SqlCommand SQLCmd = new SqlCommand(SQLStr, LocalSQLDBConnection);
                SQLCmd.CommandTimeout = CommandTimeOut;
                SQLCmd.Parameters.AddWithValue("@SLI_ID", SLI_ID);
                SqlDataAdapter da = new SqlDataAdapter(SQLCmd);
                da.Fill(TempDataset);
                // In this branch an empty result returns "" even when ReturnLetterIfUserNotFound
                // is set.
                if (TempDataset.Tables[0].Rows.Count == 0)
                    return "";
            }
            else
            {
                // Without SLI_ID the rows are joined through TemplateNumber. "1 = 1" lets every
                // later filter begin with "And".
                String SQLStr = @"
Select ConfigurationTable.*
, Students.*
, PasswordSettings.*
From Students
Join ConfigurationTable ON Students.TemplateNumber = ConfigurationTable.Number
Left Join PasswordSettings On PasswordSettings.ID = ConfigurationTable.PasswordSettings_ID
Where
(1 = 1)
" + Options.AddOnSQL +
"\r\n";

                if (string.IsNullOrWhiteSpace(Aktivitet) == false)
                {
                    // Unless FutureUsers is set, users whose StartDato lies after today are left
                    // out; SQL Server style 105 reads the text as dd-mm-yyyy.
                    if (FutureUsers == false)
                        SQLStr +=
                            "And (Convert(Date, StartDato, 105) <= Convert(Date, GetDate()))";
                    // A row passes if its SlutDato equals the activity's end date (nulls compare
                    // as '') or is today or later (a null SlutDato counts as today). It must also
                    // be null or at most ActivitiesKeepAliveAfterEndStr days back: with 30, an end
                    // date 10 days ago passes and one 40 days ago does not.
                    SQLStr += @"
And ((IsNull(SlutDato, '') = IsNull(Aktiviteter_SlutDato, '')) OR (Convert(Date, IsNull(SlutDato, Format(GetDate(), 'dd-MM-yyyy')), 105) >= Convert(Date, GetDate())))
And ((SlutDato Is Null) Or (Convert(Date, SlutDato, 105) >= DateAdd(Day, -" + ActivitiesKeepAliveAfterEndStr + @", Convert(Date, GetDate()))))
And (Students.Aktivitet = '" + Aktivitet.Replace("'", "''") + @"')
";
                }

                // UserNames narrow the rows to those StudieNr values, each quoted with its single
                // quotes doubled.
                if ((UserNames != null) && (UserNames.Length > 0))
                    SQLStr = SQLStr + "And (Students.StudieNr In (" + String.Join(", ", UserNames.Select(x => "'" + x.Replace("'", "''") + "'")) + "))\n\r";

                // Sort only adds leading keys, and StudieNr, UserTypes_ID end every order. Rows of
                // one user with equal leading keys are therefore adjacent, which lets the
                // OldTableUsername check skip the repeats.
                SQLStr = SQLStr + "Order By ";

                // Any other SortOrder value orders by StudieNr and UserTypes_ID only.
                switch (Sort)
                {
                    case SortOrder.NameSorted:
                        SQLStr = SQLStr + " Efternavn, Fornavne, ";
                        break;
                    case SortOrder.FullNameSorted:
                        SQLStr = SQLStr + " FullName, ";
                        break;
                    case SortOrder.SLI_IDSorted:
                        SQLStr = SQLStr + " IDFromAdministrativeSystem, ";
                        break;
                }

                SQLStr = SQLStr + " StudieNr, UserTypes_ID";

                SqlCommand SQLCmd = new SqlCommand(SQLStr, LocalSQLDBConnection);
                SQLCmd.CommandTimeout = CommandTimeOut;
                SqlDataAdapter da = new SqlDataAdapter(SQLCmd);
                da.Fill(TempDataset);

                if ((string.IsNullOrWhiteSpace(Aktivitet) == false) && (FutureUsers == false))
                {
                    // If an activity finds no user who has started, the query runs again without
                    // the StartDato test, so users who have not started yet still get output.
                    if (TempDataset.Tables[0].Rows.Count == 0)
                    {
                        TempDataset.Tables.Clear();
                        // This Replace removes the filter only if its text matches the text
                        // appended above character for character; the two strings must change
                        // together.
                        SQLStr = SQLStr.Replace(@"And (Convert(Date, StartDato, 105) <= Convert(Date, GetDate()))", ""); 
                        SQLCmd = new SqlCommand(SQLStr, LocalSQLDBConnection);
                        SQLCmd.CommandTimeout = CommandTimeOut;
                        da = new SqlDataAdapter(SQLCmd);
                        da.Fill(TempDataset);
                        // With ReturnLetterIfUserNotFound set, an empty result goes on and later
                        // returns HTMLCodeFind instead of "".
                        if (TempDataset.Tables[0].Rows.Count == 0)
                            if (Options.ReturnLetterIfUserNotFound == false)
                                return "";
                    }
                }
                else
                {
                    if (TempDataset.Tables[0].Rows.Count == 0)
                        if (Options.ReturnLetterIfUserNotFound == false)
                            return "";
                }
            }

            // The TagInStr results are kept as flags that gate the per-user work below. The four
            // calls whose result is dropped are kept only for what they do to State.
            PictureInStr = State.TagInStr("<Picture>");
            PasswordInStr = State.TagInStr("<Password>");
            PasswordAsterisksInStr = State.TagInStr("<Password asterisks>");
            UPNInStr = State.TagInStr("<UPN>");
            HomeDriveLetterInStr = State.TagInStr("<HomeDriveLetter>");
            HomeFolderPathInStr = State.TagInStr("<HomeDrivePath>");
            ProfilePathInStr = State.TagInStr("<ProfilePath>");
            EmailInStr = State.TagInStr("<Email>");
            OfficeInStr = State.TagInStr("<Office>");
            DescriptionInStr = State.TagInStr("<Description>");
            State.TagInStr("<Username>");
            State.TagInStr("<Name>");
            State.TagInStr("<Firstname>");
            State.TagInStr("<Lastname>");
            AfdelingInStr = State.TagInStr("<Department>");
            LokationInStr = State.TagInStr("<Location>");
            NetBiosNameInStr = State.TagInStr("<NetBiosName>");
            AddFirstChar2Path = State.TagInStr("<AddFirstChar2Path>");
            AddLastChar2Path = State.TagInStr("<AddLastChar2Path>");
            PictureSmallInStr = State.TagInStr("<Picture small>");
            PictureMediumInStr = State.TagInStr("<Picture medium>");
            PictureLargeInStr = State.TagInStr("<Picture large>");

            // These two replacements serve only the early returns; each user's output gets its own
            // <Date> and <Time> replacements in the loop.
            State.HTMLCodeFind = State.HTMLCodeFind.Replace("<Date>", DateTime.Now.Date.ToShortDateString());
            State.HTMLCodeFind = State.HTMLCodeFind.Replace("<Time>", trimmedTimeNow.ToString());
            // A block such as <Labels Rows=3 Columns=2>cell</Labels> yields pages of 3 rows by 2
            // columns, and each user gets one copy of the cell text.
            if (HTMLCode.Contains("<Labels Rows="))
            {
                TableInStr = true;
                String DummyStr = HTMLCode.Substring(HTMLCode.IndexOf("<Labels Rows="));
                // Rows is the trimmed text between "<Labels Rows=" (13 characters) and "Columns=".
                // For "<Labels Rows=3 Columns=2>", "Columns=" is at index 15, so Substring(13, 2)
                // is "3 ", which gives 3. Text that is not a number makes Convert.ToInt32 throw.
                TableRows = Convert.ToInt32(DummyStr.Substring("<Labels Rows=".Length, DummyStr.IndexOf("Columns=") + 1 - "<Labels Rows=".Length - 1).Trim());
                DummyStr = HTMLCode.Substring(HTMLCode.IndexOf("Columns="));

                // The column number ends at the first space if a space comes before ">", otherwise
                // at ">".
                String SplitterStr = ">";
                if ((DummyStr.IndexOf(" ") >= 0) && (DummyStr.IndexOf(">") > DummyStr.IndexOf(" ")))
                    SplitterStr = " ";

                // For "Columns=2 border=1>" the space is at index 9, so Substring(8, 1) is "2".
                TableColumns = Convert.ToInt32(DummyStr.Substring("Columns=".Length, DummyStr.IndexOf(SplitterStr) + 1 - "Columns=".Length - 1).Trim());

                DummyStr = DummyStr.Substring("Columns=".Length + TableColumns.ToString().Length - 3);
                // When other attributes follow, the text up to ">" is kept in TableParams and
                // written into every opening table tag.
                if (SplitterStr == " ")
                    TableParams = DummyStr.Substring(0, DummyStr.IndexOf(">"));

                // TableStr is the text between the tag's ">" and the first "</Labels>"; it is the
                // cell template copied once per user.
                TableStr = DummyStr.Substring(DummyStr.IndexOf(">") + 1, DummyStr.IndexOf("</Labels>") + 1 - (DummyStr.IndexOf(">") + 1 + 1));
                // Everything from "<Labels Rows=" through the last "</Labels>" (9 characters)
                // becomes the marker <TableInStr>, which the finished tables replace when output
                // is appended.
                if (HTMLCode.IndexOf("<Labels Rows=") + 1 == 1)
                    HTMLCode = "<TableInStr>" + HTMLCode.Substring(HTMLCode.LastIndexOf("</Labels>") + 1 + 8);
                else
                    HTMLCode = HTMLCode.Substring(0, HTMLCode.IndexOf("<Labels Rows=")) + "<TableInStr>" + HTMLCode.Substring(HTMLCode.LastIndexOf("</Labels>") + 1 + 8);

                if (HTMLCode == "<")
                    HTMLCode = "<TableInStr>";
                // Integer division sets the widths: 3 columns give 33% per cell and a 99% table.
                // Columns=0 throws DivideByZeroException.
                TableColumnWidtInPercent = 100 / TableColumns;
                TableWidtInPercent = TableColumnWidtInPercent * TableColumns;
            }

            // A block such as <List Rows=5>item</List> repeats the item text once per user, with a
            // page break after every 5 users.
            if (HTMLCode.Contains("<List Rows="))
            {
                ListInStr = true;
                String DummyStr = HTMLCode.Substring(HTMLCode.IndexOf("<List Rows="));
                // The row count is the text between "<List Rows=" (11 characters) and the first
                // ">". "x" in any case sets 100000000, so a break comes only after that many
                // users.
                String ListRowsStr = DummyStr.Substring("<List Rows=".Length, DummyStr.IndexOf(">") + 1 - "<List Rows=".Length - 1).Trim(' ');
                if (ListRowsStr.Equals("x", StringComparison.OrdinalIgnoreCase))
                    ListRows = 100000000;
                else
                    ListRows = Convert.ToInt32(ListRowsStr);

                // ListStr is the text between the tag's ">" and the first "</List>".
                ListStr = DummyStr.Substring(DummyStr.IndexOf(">") + 1, DummyStr.IndexOf("</List>") + 1 - (DummyStr.IndexOf(">") + 1 + 1));
                ListStr = ListStr.Replace("</List>", "");

                // Everything through the last "</List>" (7 characters) becomes the marker
                // <ListInStr>.
                if (HTMLCode.IndexOf("<List Rows=") + 1 == 1)
                    HTMLCode = "<ListInStr>" + HTMLCode.Substring(HTMLCode.LastIndexOf("</List>") + 1 + 6);
                else
                    HTMLCode = HTMLCode.Substring(0, HTMLCode.IndexOf("<List Rows=")) + "<ListInStr>" + HTMLCode.Substring(HTMLCode.LastIndexOf("</List>") + 1 + 6);

                if (HTMLCode == "<")
                {
                    HTMLCode = "<ListInStr>";
                    ListStrBefore = "";
                    ListStrAfter = "";
                }
                else
                {
                    // ListStrBefore and ListStrAfter are the template text around the marker. At
                    // each list page break they close the page and open the next one.
                    ListStrBefore = HTMLCode.Substring(0, HTMLCode.IndexOf("<ListInStr>"));
                    ListStrAfter = HTMLCode.Substring(HTMLCode.IndexOf("<ListInStr>") + 1 + 10);
                }
            }
            if (TempDataset.Tables.Count == 0)
                return State.HTMLCodeFind;

            // DBFields collects every result column whose exact, case-sensitive "<ColumnName>" tag
            // occurs in the template. Mobilephone is skipped in any casing because <MobilePhone>
            // is filled from the row itself.
            List<String> DBFields = new List<String>();
            foreach (DataColumn Row in TempDataset.Tables[0].Columns)
            {
                switch (Row.ColumnName.ToLower())
                {
                    case "mobilephone":
                        break;
                    default:
                        if (State.HTMLCodeFind.Contains("<" + Row.ColumnName + ">"))
                        {
                            DBFields.Add(Row.ColumnName);
                            // Removing the tag from HTMLCodeFind keeps raw column tags out of the
                            // early returns.
                            State.HTMLCodeFind = State.HTMLCodeFind.Replace("<" + Row.ColumnName + ">", "");
                            DBFieldsInStr = true;
                        }
                        break;
                }
            }
            // The ReturnLetterIfUserNotFound case ends here, with the template copy and no user
            // data.
            if (TempDataset.Tables[0].Rows.Count == 0)
                return State.HTMLCodeFind;

            List<DataRow> DBFieldDataset = new List<DataRow>();
            // The second query yields one row per StudieNr; Min() picks a single value for each
            // tagged column when a user has several rows. The column names go into the SQL as
            // written, and the join uses TemplateNumber even in the SLI_ID case.
            if (DBFieldsInStr == true)
            {
                String sql = $@"
Select StudieNr As UserName
{String.Join("", DBFields.Select(x => ", Min(" + x + ") As " + x + "\r\n").ToArray())}
From Students
Left Join ConfigurationTable ON Students.TemplateNumber = ConfigurationTable.Number
Left Join PasswordSettings On PasswordSettings.ID = ConfigurationTable.PasswordSettings_ID
Where
(Students.StudieNr In ({String.Join(", ", TempDataset.Tables[0].AsEnumerable().Select(x => x["StudieNr"].ToString()).ToList().Distinct().Select(x => "'" + x.Replace("'", "''") + "'"))}))
{(String.IsNullOrWhiteSpace(Aktivitet) == false ? "And (Students.Aktivitet = '" + Aktivitet.Replace("'", "''") + "') " : "")}
{Options.AddOnSQL}
Group By Students.StudieNr
Order By Students.StudieNr
";

                DataSet DummyTempDataset = new DataSet();
                using (SqlCommand SQLCmd = new SqlCommand(sql, LocalSQLDBConnection))
                {
                    SqlDataAdapter da = new SqlDataAdapter(SQLCmd);
                    da.Fill(DummyTempDataset);
                    // DBFieldDataset is searched by UserName once per user further down.
                    DBFieldDataset = DummyTempDataset.Tables[0].AsEnumerable().ToList();
                }


            }

            // DomainAccounts is fetched only when a directory-based tag occurs and it has no value
            // yet; a value already present is reused.
            if ((DomainAccounts == null) && ((HomeDriveLetterInStr == true) || (HomeFolderPathInStr == true) || (EmailInStr == true) || (OfficeInStr == true) || (DescriptionInStr == true) || (ProfilePathInStr == true) || (UPNInStr == true) || (NetBiosNameInStr == true)))
            {
                DomainAccounts = await GetDomainAccounts();
            }

            // HTMLCodeDummy holds one letter, or all label cells or list items of the run.
            // HTMLCodeAll collects finished output.
            State.HTMLCodeDummy = "";
            StringBuilder HTMLCodeAll = new StringBuilder();

            // In label and list mode the inner loop walks every row once and Counter ends on the
            // last row, so the outer loop makes one pass. In single-letter mode the inner loop
            // stops after each finished user and the outer loop resumes from there.
            for (int Counter = 0; Counter < TempDataset.Tables[0].Rows.Count; Counter++)
            {
                for (int InnerCounter = Counter; InnerCounter < TempDataset.Tables[0].Rows.Count; )
                {
                    // RowContext ties the current row, the shared State and, while directory tags
                    // are filled, the directory user object together for the helper calls below.
                    UserRowContext RowContext = new UserRowContext();
                    RowContext.State = State;
                    RowContext.Row = TempDataset.Tables[0].Rows[InnerCounter];
                    RowContext.User = null;
                    DataRow Row = RowContext.Row;
                    String Name = "";
                    String Address = "";
                    String City = "";
                    String PostalCode = "";
                    String Phone = "";
                    String Activity = "";
                    String MobilePhone = "";
                    String StartDate = "";
                    String EndDate = "";
                    String FirstName = "";
                    String LastName = "";
                    String UPN = "";
                    String IDFromAdministrativeSystem = "";
                    String BirthDay = "";
                    String SSN = "";

                    // UserName is set before the type filter, so a skipped row still changes
                    // State.UserName, which the append test after the inner loop compares.
                    State.UserName = Row["StudieNr"].ToString();
                    // Only the first of adjacent rows with the same StudieNr is handled; rows the
                    // outer loop meets a second time pass through here without effect.
                    if (OldTableUsername != State.UserName)
                    {
                        OldTableUsername = State.UserName;
                        if ((CanBeUsedOnUserType == 0) || ((CanBeUsedOnUserType == 1) && ((UserTypes)Row["UserTypes_ID"] == UserTypes.Employee)) || ((CanBeUsedOnUserType == 2) && (((UserTypes)Row["UserTypes_ID"] == UserTypes.Student) || ((UserTypes)Row["UserTypes_ID"] == UserTypes.Employee_Private) || ((UserTypes)Row["UserTypes_ID"] == UserTypes.Employee_External))))
                        {
                            if (TableInStr == true)
                            {
                                // The first cell of a row opens a <tr>; every cell gets the same
                                // percentage width.
                                if (TableColumnsCounter == 0)
                                    State.HTMLCodeDummy = State.HTMLCodeDummy + "<tr><td style=\"width:" + TableColumnWidtInPercent.ToString() + "%;\">" + TableStr;
                                else
                                    State.HTMLCodeDummy = State.HTMLCodeDummy + "<td style=\"width:" + TableColumnWidtInPercent.ToString() + "%;\">" + TableStr;
                            }
                            else
                            {
                                // A list appends one more copy of ListStr. A single letter starts
                                // over from a fresh copy of HTMLCode, so each user gets a clean
                                // template.
                                if (ListInStr == true)
                                    State.HTMLCodeDummy = State.HTMLCodeDummy + ListStr;
                                else
                                    State.HTMLCodeDummy = HTMLCode;
                            }

                            // The values are read once per user and used by the replacements
                            // below.
                            Activity = RowContext.GetRowStr("Aktivitet");
                            Name = RowContext.GetRowStr("Fullname");
                            Phone = RowContext.GetRowStr("PhoneNumber");
                            MobilePhone = RowContext.GetRowStr("Mobilephone");
                            StartDate = RowContext.GetRowStr("StartDato", false);
                            EndDate = RowContext.GetRowStr("SlutDato", false);
                            FirstName = RowContext.GetRowStr("ForNavne");
                            LastName = RowContext.GetRowStr("EfterNavn");
                            IDFromAdministrativeSystem = RowContext.GetRowStr("IDFromAdministrativeSystem", false);
                            BirthDay = RowContext.GetRowStr("BirthDay", false);
                            String ActivityDescription = RowContext.GetRowStr("ActivityDescription");
                            String ActivityShortDescription = RowContext.GetRowStr("Kort_Betegnelse");
                            String ActivityStartDate = RowContext.GetRowStr("Aktiviteter_StartDato", false);
                            String ActivityEndDate = RowContext.GetRowStr("Aktiviteter_SlutDato", false);

                            State.HTMLCodeDummy = State.HTMLCodeDummy.Replace("<Username>", !string.IsNullOrWhiteSpace(State.UserName) ? State.UserName : State.ReplaceWithEmptyString);
                            State.HTMLCodeDummy = State.HTMLCodeDummy.Replace("<Activity>", !string.IsNullOrWhiteSpace(Activity) ? Activity : State.ReplaceWithEmptyString);
                            State.HTMLCodeDummy = State.HTMLCodeDummy.Replace("<Name>", !string.IsNullOrWhiteSpace(Name) ? Name : State.ReplaceWithEmptyString);
                            // With SecretAddress set, address, city and postal code are all
                            // printed as "-". A null SecretAddress counts as not set.
                            if ((Row["SecretAddress"] == DBNull.Value) || ((bool)Row["SecretAddress"] == false))
                            {
                                Address = RowContext.GetRowStr("Adresse");
                                Address = !string.IsNullOrWhiteSpace(Address) ? Address : State.ReplaceWithEmptyString;
                                City = RowContext.GetRowStr("City");
                                City = !string.IsNullOrWhiteSpace(City) ? City : State.ReplaceWithEmptyString;
                                PostalCode = RowContext.GetRowStr("PostNummer");
                                PostalCode = !string.IsNullOrWhiteSpace(PostalCode) ? PostalCode : State.ReplaceWithEmptyString;
                            }
                            else
                            {
                                Address = "-";
                                City = "-";
                                PostalCode = "-";
                            }
                            State.HTMLCodeDummy = State.HTMLCodeDummy.Replace("<Address>", !string.IsNullOrWhiteSpace(Address) ? Address : State.ReplaceWithEmptyString);
                            State.HTMLCodeDummy = State.HTMLCodeDummy.Replace("<City>", !string.IsNullOrWhiteSpace(City) ? City : State.ReplaceWithEmptyString);
                            State.HTMLCodeDummy = State.HTMLCodeDummy.Replace("<Postal code>", !string.IsNullOrWhiteSpace(PostalCode) ? PostalCode : State.ReplaceWithEmptyString);
                            State.HTMLCodeDummy = State.HTMLCodeDummy.Replace("<Phone>", !string.IsNullOrWhiteSpace(Phone) ? Phone : State.ReplaceWithEmptyString);
                            State.HTMLCodeDummy = State.HTMLCodeDummy.Replace("<MobilePhone>", !string.IsNullOrWhiteSpace(MobilePhone) ? MobilePhone : State.ReplaceWithEmptyString);
                            State.HTMLCodeDummy = State.HTMLCodeDummy.Replace("<StartDate>", !string.IsNullOrWhiteSpace(StartDate) ? StartDate : State.ReplaceWithEmptyString);
                            State.HTMLCodeDummy = State.HTMLCodeDummy.Replace("<EndDate>", !string.IsNullOrWhiteSpace(EndDate) ? EndDate : State.ReplaceWithEmptyString);
                            State.HTMLCodeDummy = State.HTMLCodeDummy.Replace("<Date>", DateTime.Now.Date.ToShortDateString());
                            State.HTMLCodeDummy = State.HTMLCodeDummy.Replace("<Time>", trimmedTimeNow.ToString());
                            State.HTMLCodeDummy = State.HTMLCodeDummy.Replace("<Firstname>", !string.IsNullOrWhiteSpace(FirstName) ? FirstName : State.ReplaceWithEmptyString);
                            State.HTMLCodeDummy = State.HTMLCodeDummy.Replace("<Lastname>", !string.IsNullOrWhiteSpace(LastName) ? LastName : State.ReplaceWithEmptyString);

                            // RowCounter gives each handled user a running number in <RowCounter>;
                            // RowCount keeps the same total for <RowCount> at the end.
                            RowCounter = RowCounter + 1;
                            State.HTMLCodeDummy = State.HTMLCodeDummy.Replace("<RowCounter>", RowCounter.ToString());

                            RowCount = RowCount + 1;

                            //   Per side 
                            PageRowCount = PageRowCount + 1;
                            // <PageRowCounter> gets the running number on the page. <PageRowCount>
                            // is filled only when the page ends, with the page's total.
                            PageRowCounter = PageRowCounter + 1;
                            State.HTMLCodeDummy = State.HTMLCodeDummy.Replace("<PageRowCounter>", PageRowCounter.ToString());

                            // The CPR value is shown only to a student with ShowSSN or an employee
                            // with ShowEmployeeSSN; a null CPR becomes ReplaceWithEmptyString.
                            // Everyone else gets "-".
                            if ((ShowSSN == true) && ((UserTypes)Row["UserTypes_ID"] == UserTypes.Student))
                                SSN = Row["CPR"] == DBNull.Value ? "" : Row["CPR"].ToString();
                            else
                            if ((ShowEmployeeSSN == true) && ((UserTypes)Row["UserTypes_ID"] == UserTypes.Employee))
                                SSN = Row["CPR"] == DBNull.Value ? "" : Row["CPR"].ToString();
                            else
                                SSN = "-";

                            State.HTMLCodeDummy = State.HTMLCodeDummy.Replace("<SSN>", !string.IsNullOrWhiteSpace(SSN) ? SSN : State.ReplaceWithEmptyString);

                            State.HTMLCodeDummy = State.HTMLCodeDummy.Replace("<IDFromAdministrativeSystem>", !string.IsNullOrWhiteSpace(IDFromAdministrativeSystem) ? IDFromAdministrativeSystem : State.ReplaceWithEmptyString);

                            State.HTMLCodeDummy = State.HTMLCodeDummy.Replace("<BirthDay>", !string.IsNullOrWhiteSpace(BirthDay) ? BirthDay : State.ReplaceWithEmptyString);
                            State.HTMLCodeDummy = State.HTMLCodeDummy.Replace("<Activity description>", !string.IsNullOrWhiteSpace(ActivityDescription) ? ActivityDescription : State.ReplaceWithEmptyString);
                            State.HTMLCodeDummy = State.HTMLCodeDummy.Replace("<Activity short description>", !string.IsNullOrWhiteSpace(ActivityShortDescription) ? ActivityShortDescription : State.ReplaceWithEmptyString);
                            State.HTMLCodeDummy = State.HTMLCodeDummy.Replace("<Activity StartDate>", !string.IsNullOrWhiteSpace(ActivityStartDate) ? ActivityStartDate : State.ReplaceWithEmptyString);
                            State.HTMLCodeDummy = State.HTMLCodeDummy.Replace("<Activity EndDate>", !string.IsNullOrWhiteSpace(ActivityEndDate) ? ActivityEndDate : State.ReplaceWithEmptyString);

                            // Once a tag in ListStrBefore or ListStrAfter is replaced it is gone,
                            // so the text around the list carries the activity values of the first
                            // handled user.
                            ListStrBefore = ListStrBefore.Replace("<Date>", DateTime.Now.Date.ToShortDateString());
                            ListStrBefore = ListStrBefore.Replace("<Activity>", !string.IsNullOrWhiteSpace(Activity) ? Activity : State.ReplaceWithEmptyString);
                            ListStrBefore = ListStrBefore.Replace("<Activity description>", !string.IsNullOrWhiteSpace(ActivityDescription) ? ActivityDescription : State.ReplaceWithEmptyString);
                            ListStrBefore = ListStrBefore.Replace("<Activity short description>", !string.IsNullOrWhiteSpace(ActivityShortDescription) ? ActivityShortDescription : State.ReplaceWithEmptyString);
                            ListStrBefore = ListStrBefore.Replace("<Activity StartDate>", !string.IsNullOrWhiteSpace(ActivityStartDate) ? ActivityStartDate : State.ReplaceWithEmptyString);
                            ListStrBefore = ListStrBefore.Replace("<Activity EndDate>", !string.IsNullOrWhiteSpace(ActivityEndDate) ? ActivityEndDate : State.ReplaceWithEmptyString);

                            ListStrAfter = ListStrAfter.Replace("<Date>", DateTime.Now.Date.ToShortDateString());
                            ListStrAfter = ListStrAfter.Replace("<Activity>", !string.IsNullOrWhiteSpace(Activity) ? Activity : State.ReplaceWithEmptyString);
                            ListStrAfter = ListStrAfter.Replace("<Activity description>", !string.IsNullOrWhiteSpace(ActivityDescription) ? ActivityDescription : State.ReplaceWithEmptyString);
                            ListStrAfter = ListStrAfter.Replace("<Activity short description>", !string.IsNullOrWhiteSpace(ActivityShortDescription) ? ActivityShortDescription : State.ReplaceWithEmptyString);
                            ListStrAfter = ListStrAfter.Replace("<Activity StartDate>", !string.IsNullOrWhiteSpace(ActivityStartDate) ? ActivityStartDate : State.ReplaceWithEmptyString);
                            ListStrAfter = ListStrAfter.Replace("<Activity EndDate>", !string.IsNullOrWhiteSpace(ActivityEndDate) ? ActivityEndDate : State.ReplaceWithEmptyString);

                            // The text around labels or a list takes the activity once; a letter of its own is copied from HTMLCode for each user
                            if ((TableInStr == true) || (ListInStr == true))
                            {
                                HTMLCode = HTMLCode.Replace("<Date>", DateTime.Now.Date.ToShortDateString());
                                HTMLCode = HTMLCode.Replace("<Activity>", !string.IsNullOrWhiteSpace(Activity) ? Activity : State.ReplaceWithEmptyString);
                                HTMLCode = HTMLCode.Replace("<Activity description>", !string.IsNullOrWhiteSpace(ActivityDescription) ? ActivityDescription : State.ReplaceWithEmptyString);
                                HTMLCode = HTMLCode.Replace("<Activity short description>", !string.IsNullOrWhiteSpace(ActivityShortDescription) ? ActivityShortDescription : State.ReplaceWithEmptyString);
                                HTMLCode = HTMLCode.Replace("<Activity StartDate>", !string.IsNullOrWhiteSpace(ActivityStartDate) ? ActivityStartDate : State.ReplaceWithEmptyString);
                                HTMLCode = HTMLCode.Replace("<Activity EndDate>", !string.IsNullOrWhiteSpace(ActivityEndDate) ? ActivityEndDate : State.ReplaceWithEmptyString);
                            }

                            // Pictures are looked up as PrivateBinPath\..\Pictures\<UserName>.jpg
                            // and then .jpeg; the file type only affects the mail case.
                            if ((PictureInStr == true) || (PictureSmallInStr == true) || (PictureMediumInStr == true) || (PictureLargeInStr == true))
                            {
                                String pathwithoutextension = Options.PrivateBinPath + "\\..\\Pictures\\" + State.UserName;
                                String fileType = "";
                                if (File.Exists(pathwithoutextension + ".jpg"))
                                {
                                    fileType = "jpg";
                                }
                                else
                                if (File.Exists(pathwithoutextension + ".jpeg"))
                                {
                                    fileType = "jpeg";
                                }

                                // For mail, picture tags become cid: references that point to
                                // embedded parts: one per size for a user with a file,
                                // "cid:nopicture" otherwise.
                                if (Options.includeImagesInMails)
                                {
                                    if (fileType != "")
                                    {
                                        State.HTMLCodeDummy = State.HTMLCodeDummy.Replace("<Picture>", "cid:" + State.UserName);
                                        State.HTMLCodeDummy = State.HTMLCodeDummy.Replace("<Picture small>", "cid:Small-" + State.UserName);
                                        State.HTMLCodeDummy = State.HTMLCodeDummy.Replace("<Picture medium>", "cid:Medium-" + State.UserName);
                                        State.HTMLCodeDummy = State.HTMLCodeDummy.Replace("<Picture large>", "cid:Large-" + State.UserName);
                                    }
                                    else
                                    {
                                        State.HTMLCodeDummy = State.HTMLCodeDummy.Replace("<Picture>", "cid:nopicture");
                                        State.HTMLCodeDummy = State.HTMLCodeDummy.Replace("<Picture small>", "cid:nopicture");
                                        State.HTMLCodeDummy = State.HTMLCodeDummy.Replace("<Picture medium>", "cid:nopicture");
                                        State.HTMLCodeDummy = State.HTMLCodeDummy.Replace("<Picture large>", "cid:nopicture");
                                    }

                                }
                                else
                                {
                                    // Outside mail, each picture tag that occurs becomes ServerURL
                                    // followed by the GetImage result for that size.
                                    if (PictureInStr == true)
                                    {
                                        State.HTMLCodeDummy = State.HTMLCodeDummy.Replace("<Picture>", ServerURL + GetImage(PictureTypes.User, State.UserName, PictureSize.Original, true));
                                    }

                                    if (PictureSmallInStr == true)
                                    {
                                        State.HTMLCodeDummy = State.HTMLCodeDummy.Replace("<Picture small>", ServerURL + GetImage(PictureTypes.User, State.UserName, PictureSize.Small, true));
                                    }

                                    if (PictureMediumInStr == true)
                                    {
                                        State.HTMLCodeDummy = State.HTMLCodeDummy.Replace("<Picture medium>", ServerURL + GetImage(PictureTypes.User, State.UserName, PictureSize.Medium, true));
                                    }

                                    if (PictureLargeInStr == true)
                                    {
                                        State.HTMLCodeDummy = State.HTMLCodeDummy.Replace("<Picture large>", ServerURL + GetImage(PictureTypes.User, State.UserName, PictureSize.Large, true));
                                    }
                                }
                            }

                            // The column decides per user: true inserts the first (or last)
                            // character of the user name, false inserts ReplaceWithEmptyString.
                            if (AddFirstChar2Path == true)
                                State.HTMLCodeDummy = State.HTMLCodeDummy.Replace("<AddFirstChar2Path>", (bool)Row["AddFirstChar2Path"] == true ? State.UserName.Substring(0, 1) : State.ReplaceWithEmptyString);
                            if (AddLastChar2Path == true)
                                State.HTMLCodeDummy = State.HTMLCodeDummy.Replace("<AddLastChar2Path>", (bool)Row["AddLastChar2Path"] == true ? State.UserName.Substring(State.UserName.Length - 1, 1) : State.ReplaceWithEmptyString);

                            if (PasswordInStr == true)
                            {
                                // Types other than Employee and Student always see the password. A
                                // student with ShowSSN or an employee with ShowEmployeeSSN sees it
                                // too. Otherwise the password is shown only when the row's
                                // PasswordComboBox is null or does not contain "CPR".
                                ShowPassword = false;
                                if ((UserTypes)Row["UserTypes_ID"] != UserTypes.Employee && (UserTypes)Row["UserTypes_ID"] != UserTypes.Student)
                                    ShowPassword = true;
                                else
                                {
                                    if ((ShowSSN == true) && ((UserTypes)Row["UserTypes_ID"] == UserTypes.Student))
                                        ShowPassword = true;
                                    if ((ShowEmployeeSSN == true) && ((UserTypes)Row["UserTypes_ID"] == UserTypes.Employee))
                                        ShowPassword = true;
                                    if (ShowPassword == false)
                                    {
                                        if ((ShowSSN == false) && ((UserTypes)Row["UserTypes_ID"] == UserTypes.Student))
                                        {
                                            if ((Row["PasswordComboBox"] == DBNull.Value) || !Row["PasswordComboBox"].ToString().Contains("CPR"))
                                                ShowPassword = true;
                                        }
                                        else
                                        if ((ShowEmployeeSSN == false) && ((UserTypes)Row["UserTypes_ID"] == UserTypes.Employee))
                                        {
                                            if ((Row["PasswordComboBox"] == DBNull.Value) || !Row["PasswordComboBox"].ToString().Contains("CPR"))
                                                ShowPassword = true;
                                        }
                                    }
                                }

                                if (ShowPassword == true)
                                {
                                    // The password comes from GeneratePassword for this one user
                                    // name; the first entry's Value is used.
                                    String DefaultPwd = (await GeneratePassword(new List<string>() { State.UserName }, false, null)).First().Value;
                                    State.HTMLCodeDummy = State.HTMLCodeDummy.Replace("<Password>", !string.IsNullOrWhiteSpace(DefaultPwd) ? DefaultPwd : State.ReplaceWithEmptyString);
                                }
                                else
                                    State.HTMLCodeDummy = State.HTMLCodeDummy.Replace("<Password>", State.ReplaceWithEmptyString);
                            }

                            // <Password asterisks> shows the generated password only while the
                            // stored one still equals it, and "********" once the two differ.
                            if (PasswordAsterisksInStr == true)
                            {
                                String DefaultPwd = "";
                                try
                                {
                                    // A UMSException from GeneratePassword leaves DefaultPwd as
                                    // "".
                                    DefaultPwd = (await GeneratePassword(new List<string>() { State.UserName }, false, null)).First().Value;
                                }
                                catch (UMSException)
                                {
                                }

                                String CurrentPwd = "";
                                try
                                {
                                    // A PasswordIsEmpty error counts as still having the default
                                    // password. Other UMSException codes leave CurrentPwd as "",
                                    // which matches only when DefaultPwd is "" as well.
                                    CurrentPwd = await GetDeCryptedPassword(State.UserName, true, LocalSQLDBConnection);
                                }
                                catch (UMSException ex)
                                {
                                    if (ex.ExceptionCode == UMSExceptionCode.PasswordIsEmpty)
                                        CurrentPwd = DefaultPwd;
                                }
                                // When both are "", the tag becomes ReplaceWithEmptyString rather
                                // than asterisks.
                                if (DefaultPwd == CurrentPwd)
                                    State.HTMLCodeDummy = State.HTMLCodeDummy.Replace("<Password asterisks>", !string.IsNullOrWhiteSpace(DefaultPwd) ? DefaultPwd : State.ReplaceWithEmptyString);
                                else
                                    State.HTMLCodeDummy = State.HTMLCodeDummy.Replace("<Password asterisks>", "********");
                            }

                            if (AfdelingInStr == true)
                            {
                                // Department and location come from the AfdelingsNavn and Lokation
                                // columns of the row.
                                String Afdeling = RowContext.GetRowStr("AfdelingsNavn");
                                State.HTMLCodeDummy = State.HTMLCodeDummy.Replace("<Department>", !string.IsNullOrWhiteSpace(Afdeling) ? Afdeling : State.ReplaceWithEmptyString);
                            }
                            if (LokationInStr == true)
                            {
                                String Lokation = RowContext.GetRowStr("Lokation");
                                State.HTMLCodeDummy = State.HTMLCodeDummy.Replace("<Location>", !string.IsNullOrWhiteSpace(Lokation) ? Lokation : State.ReplaceWithEmptyString);
                            }

                            if ((HomeDriveLetterInStr == true) || (HomeFolderPathInStr == true) || (EmailInStr == true) || (OfficeInStr == true) || (DescriptionInStr == true) || (ProfilePathInStr == true) || (UPNInStr == true) || (NetBiosNameInStr == true))
                            {
                                // A DirectoryEntry is built only when FQDNAddUser changes from the
                                // previous domain, so adjacent users of one domain share it. A row
                                // without FQDNAddUser keeps the entry of an earlier row.
                                if (Row["FQDNAddUser"] != DBNull.Value)
                                    if (string.IsNullOrWhiteSpace(Row["FQDNAddUser"].ToString()) == false)
                                        if (UserOldDomain != Row["FQDNAddUser"].ToString())
                                        {
                                            // First throws InvalidOperationException if no entry
                                            // in DomainAccounts matches the domain,
                                            // case-insensitively.
                                            DomainAccount LocalServiceAccount = DomainAccounts.First(x => x.Domain.Equals(Row["FQDNAddUser"].ToString(), StringComparison.OrdinalIgnoreCase));
                                            Entry = new DirectoryEntry("LDAP://" + LocalServiceAccount.Domain, LocalServiceAccount.Domain + "\\" + LocalServiceAccount.Username, LocalServiceAccount.Password);
                                            UserOldDomain = Row["FQDNAddUser"].ToString();
                                        }
                            }

                            // NetBiosName is missing from this test because it is read from the
                            // entry, not from the user object.
                            if ((HomeDriveLetterInStr == true) || (HomeFolderPathInStr == true) || (EmailInStr == true) || (OfficeInStr == true) || (DescriptionInStr == true)|| (ProfilePathInStr == true) || (UPNInStr == true))
                            {
                                if (Entry != null)
                                    RowContext.User = AD_WEB.GetUserInfoNew(State.UserName, Entry);
                            }

                            // Each call passes a tag, the directory attribute name to fill it
                            // from, and a flag.
                            if (HomeDriveLetterInStr == true)
                            {
                                RowContext.SetHTMLCodeDummyValue("<HomeDriveLetter>", "homeDrive", false);
                            }

                            if (HomeFolderPathInStr == true)
                            {
                                RowContext.SetHTMLCodeDummyValue("<HomeDrivePath>", "homeDirectory", false);
                            }

                            if (ProfilePathInStr == true)
                            {
                                RowContext.SetHTMLCodeDummyValue("<ProfilePath>", "profilePath", false);
                            }

                            if (EmailInStr == true)
                            {
                                RowContext.SetHTMLCodeDummyValue("<Email>", "mail", false);
                            }

                            if (OfficeInStr == true)
                            {
                                RowContext.SetHTMLCodeDummyValue("<Office>", "physicalDeliveryOfficeName", true);
                            }

                            if (DescriptionInStr == true)
                            {
                                RowContext.SetHTMLCodeDummyValue("<Description>", "Description", true);
                            }

                            // The UPN has '<' and '>' escaped as HTML entities so it cannot be
                            // read as a tag.
                            if ((UPNInStr == true) && (RowContext.User != null))
                            {
                                String Dummy = "";
                                if (RowContext.User.Properties["userPrincipalName"].Count > 0)
                                {
                                    Dummy = RowContext.User.Properties["userPrincipalName"][0].ToString().Replace("<", "&lt;").Replace(">", "&gt;");
                                    UPN = Dummy;
                                }
                                State.HTMLCodeDummy = State.HTMLCodeDummy.Replace("<UPN>", !string.IsNullOrWhiteSpace(Dummy) ? Dummy : State.ReplaceWithEmptyString);
                            }

                            // The user object is cleared so the next user never sees it.
                            RowContext.User = null;

                            if (NetBiosNameInStr == true)
                            {
                                if (Entry != null)
                                    NetBiosName = AD_WEB.GetNetBiosName(Entry.Path, Entry);
                            }

                            if (NetBiosNameInStr == true)
                            {
                                State.HTMLCodeDummy = State.HTMLCodeDummy.Replace("<NetBiosName>", !string.IsNullOrWhiteSpace(NetBiosName) ? NetBiosName : State.ReplaceWithEmptyString);
                            }

                            // If the directory gave no UPN, it is read through
                            // GetADAttributeFromDB, and ReplaceWithEmptyString is used when that
                            // returns null.
                            if ((UPNInStr == true) && string.IsNullOrWhiteSpace(UPN))
                            {
                                AD_Attribute LocalGetADAttributeFromDB = await GetADAttributeFromDB(State.UserName, "userPrincipalName", "User");
                                if (LocalGetADAttributeFromDB == null)
                                    UPN = State.ReplaceWithEmptyString;
                                else
                                    UPN = LocalGetADAttributeFromDB.Value;
                                State.HTMLCodeDummy = State.HTMLCodeDummy.Replace("<UPN>", UPN != State.ReplaceWithEmptyString ? UPN : State.ReplaceWithEmptyString);
                            }

                            if (DBFieldsInStr == true)
                            {
                                // A user found in the second query gets each field's text, with a
                                // null column becoming "". A user missing from it gets
                                // ReplaceWithEmptyString for every field.
                                var DBFieldRow = DBFieldDataset.Find(x => x["UserName"].ToString() == State.UserName);
                                foreach (String Field in DBFields)
                                {
                                    if (DBFieldRow != null)
                                    {
                                        String Tekst = DBFieldRow[Field] != DBNull.Value ? DBFieldRow[Field].ToString() : "";
                                        if (Tekst != null)
                                        {
                                            State.HTMLCodeDummy = State.HTMLCodeDummy.Replace("<" + Field + ">", Tekst);
                                            continue;
                                        }
                                    }
                                    State.HTMLCodeDummy = State.HTMLCodeDummy.Replace("<" + Field + ">", State.ReplaceWithEmptyString);
                                }
                            }

                            // In single-letter mode the break ends the inner loop after one
                            // handled user, so the letter is appended before the next user starts.
                            TableColumnsCounter = TableColumnsCounter + 1;
                            if (TableInStr == true)
                                State.HTMLCodeDummy = State.HTMLCodeDummy + "</td>";
                            else
                            if (ListInStr == false)
                                break;

                            if (TableInStr == true)
                            {
                                // After TableColumns cells the row closes. After TableRows rows
                                // the page closes, unless this is the last data row: the table
                                // ends, a page break and a new table with the same width and
                                // TableParams follow, and <PageRowCount> gets this page's total.
                                if (TableColumnsCounter == TableColumns)
                                {
                                    State.HTMLCodeDummy = State.HTMLCodeDummy + "</tr>";
                                    TableRowsCounter = TableRowsCounter + 1;
                                    TableColumnsCounter = 0;
                                    if (TableRowsCounter == TableRows)
                                    {
                                        // On the last data row no new table is opened; the closing
                                        // code after the inner loop ends the table.
                                        if (InnerCounter != TempDataset.Tables[0].Rows.Count - 1)
                                        {
                                            State.HTMLCodeDummy = State.HTMLCodeDummy + "</table>" + PageBreakStr + "<table style=\"width:" + TableWidtInPercent.ToString() + "%;\" " + TableParams + " > ";
                                            State.HTMLCodeDummy = State.HTMLCodeDummy.Replace("<PageRowCount>", PageRowCount.ToString());
                                            PageRowCounter = 0;
                                            PageRowCount = 0;
                                        }
                                        TableRowsCounter = 0;
                                    }
                                }
                            }

                            if (ListInStr == true)
                            {
                                ListRowsCounter = ListRowsCounter + 1;
                                // After ListRows items the list closes with ListStrAfter, then a
                                // page break and ListStrBefore reopen it, unless this is the last
                                // data row.
                                if (ListRowsCounter == ListRows)
                                {
                                    if (InnerCounter != TempDataset.Tables[0].Rows.Count - 1)
                                    {
                                        State.HTMLCodeDummy = State.HTMLCodeDummy + ListStrAfter + PageBreakStr + ListStrBefore;
                                        State.HTMLCodeDummy = State.HTMLCodeDummy.Replace("<PageRowCount>", PageRowCount.ToString());
                                        PageRowCounter = 0;
                                        PageRowCount = 0;
                                    }
                                    ListRowsCounter = 0;
                                }
                            }
                        }
                    }
                    // Counter follows the inner loop. A break skips this line, so the next outer
                    // pass may start on a row already handled, which OldTableUsername turns into a
                    // no-op.
                    Counter = InnerCounter;
                    InnerCounter = InnerCounter + 1;
                }
                // A letter is added once, and only for a user it was made for: rows of other user types after the last user add none
                if (OldUsername != State.UserName && (TableInStr == true || ListInStr == true || State.HTMLCodeDummy != ""))
                {
                    OldUsername = State.UserName;
                    if (TableInStr == true)
                    {
                        // Length > 4 keeps Substring(Length - 5) in range. A partly filled last
                        // row gets empty cells: with 3 columns and 7 users, one cell is used, so 2
                        // padding cells are added before </tr>.
                        if (State.HTMLCodeDummy.Length > 4)
                        {
                            if (State.HTMLCodeDummy.Substring(State.HTMLCodeDummy.Length - 5) != "</tr>")
                            {
                                while (TableColumnsCounter < TableColumns)
                                {
                                    State.HTMLCodeDummy = State.HTMLCodeDummy + "<td style=\"width:" + TableColumnWidtInPercent.ToString() + "%;\">&nbsp;</td>";
                                    TableColumnsCounter = TableColumnsCounter + 1;
                                }
                                State.HTMLCodeDummy = State.HTMLCodeDummy + "</tr>";
                            }
                        }
                        // The cells are wrapped in one outer table tag; page breaks added above
                        // already closed and reopened the earlier tables inside it.
                        State.HTMLCodeDummy = "<table style=\"width:" + TableWidtInPercent.ToString() + "%;\" " + TableParams + "> " + State.HTMLCodeDummy + "</table>";
                    }
                    // The counters restart for the next letter or block.
                    TableRowsCounter = 0;
                    TableColumnsCounter = 0;
                    ListRowsCounter = 0;
                    State.HTMLCodeDummy = State.HTMLCodeDummy.Replace("<Pagebreak>", PageBreakStr);
                    // With IncludePageBreaks, PageBreakStr comes before each appended piece.
                    if (IncludePageBreaks == true)
                        HTMLCodeAll.Append(PageBreakStr);

                    // Labels and lists are put into HTMLCode at their marker, with the surrounding
                    // text that already has its activity values. A single letter is appended as it
                    // is.
                    if (TableInStr == true)
                        HTMLCodeAll.Append(HTMLCode.Replace("<TableInStr>", State.HTMLCodeDummy));
                    else
                        if (ListInStr == true)
                        HTMLCodeAll.Append(HTMLCode.Replace("<ListInStr>", State.HTMLCodeDummy));
                    else
                        HTMLCodeAll.Append(State.HTMLCodeDummy);
                    State.HTMLCodeDummy = "";
                }
            }

            // Tags still present after the loop get their final values: the last page's counters
            // and the total of handled users in <RowCount>.
            HTMLCodeAll = HTMLCodeAll.Replace("<PageRowCounter>", PageRowCounter.ToString());
            HTMLCodeAll = HTMLCodeAll.Replace("<PageRowCount>", PageRowCount.ToString());
            HTMLCodeAll = HTMLCodeAll.Replace("<RowCount>", RowCount.ToString());

            // For HTML output with page breaks, a style block that defines the pagebreak class
            // with page-break-after is placed before everything else.
            if ((CSVExport == false) && (HTMLCodeAll.Length > 0) && (IncludePageBreaks == true))
                HTMLCodeAll.Insert(0, "<p></p><style type=\"text/css\">.pagebreak {   page-break-after: always;} </style>");

            return HTMLCodeAll.ToString();

        }
    }
}
