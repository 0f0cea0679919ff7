/*
 * Reads a user's address, phones, contact data and admin systems from the Students table, finds a
 * user and domain from a phone number, opens Active Directory connections through per-domain
 * service accounts, splits collections into fixed-size chunks, and reads and stores installed
 * product versions. GetUserInformation, GetDatabaseVersion and the Update*Version methods run on
 * the class's shared SQLDBConnection, while the other queries open their own connection through
 * Connect2SQLServerNoErrorHandlingAsync and dispose it when done. Each version or date lookup
 * first scans the Wow6432Node Uninstall key under HKLM and then the native one, matching a subkey
 * by display name and publisher. Each Update*Version method pairs a version getter with an
 * install-date getter and writes both into InstalledProducts.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.IO;
using System.Security.Cryptography;
using Microsoft.Data.SqlClient;
using Microsoft.Win32;
using System.DirectoryServices;

namespace UserManagement
{
    public partial class UserManagement
    {
        /// <summary>
        /// Walks every distinct matching row of the given user type and fills each field from the
        /// first row where it is not blank; later rows fill only fields still blank. For example,
        /// if the first row has City NULL and the second has City "X", the result's City is "X". A
        /// field with no non-NULL value in any row stays null, not "".
        /// </summary>
        public async Task<UserInformation> GetUserInformation(string UserName, UMS.Common.UserTypes UserType)
        {
            UserInformation UserInformation = new UserInformation();

            // The user type is put into the text as its integer enum value; only the username goes
            // in as a parameter.
            string SQLStr = "Select Distinct AfgangsDato, City, PostNummer, Sted, Adresse, PhoneNumber, MobilePhone, InternalPhone, AlternateEmail From Students Where (UserTypes_ID = " + (int)UserType + ") And (StudieNr = @UserName)";
            SqlCommand SQLCmd = new SqlCommand(SQLStr, SQLDBConnection);
            SQLCmd.CommandTimeout = CommandTimeOut;
            // A null UserName is sent as an empty string rather than as null.
            SQLCmd.Parameters.AddWithValue("UserName", UserName ?? "");
            SqlDataReader myReader = await SQLCmd.ExecuteReaderAsync();
            while (myReader.Read())
            {
                // The blank test means a whitespace-only value from an earlier row is replaced by
                // a later non-NULL one, so the first value that is not blank wins.
                if (string.IsNullOrWhiteSpace(UserInformation.AfgangsDato))
                {
                    if (myReader["AfgangsDato"] != DBNull.Value)
                    {
                        UserInformation.AfgangsDato = myReader["AfgangsDato"].ToString();
                    }
                }

                if (string.IsNullOrWhiteSpace(UserInformation.City))
                {
                    if (myReader["City"] != DBNull.Value)
                    {
                        UserInformation.City = myReader["City"].ToString();
                    }
                }

                if (string.IsNullOrWhiteSpace(UserInformation.PostalCode))
                {
                    if (myReader["PostNummer"] != DBNull.Value)
                    {
                        UserInformation.PostalCode = myReader["PostNummer"].ToString();
                    }
                }

                if (string.IsNullOrWhiteSpace(UserInformation.Area))
                {
                    if (myReader["Sted"] != DBNull.Value)
                    {
                        UserInformation.Area = myReader["Sted"].ToString();
                    }
                }

                if (string.IsNullOrWhiteSpace(UserInformation.Street))
                {
                    if (myReader["Adresse"] != DBNull.Value)
                    {
                        UserInformation.Street = myReader["Adresse"].ToString();
                    }
                }

                if (string.IsNullOrWhiteSpace(UserInformation.PhoneNumber))
                {
                    if (myReader["PhoneNumber"] != DBNull.Value)
                    {
                        UserInformation.PhoneNumber = myReader["PhoneNumber"].ToString();
                    }
                }

                if (string.IsNullOrWhiteSpace(UserInformation.MobilePhone))
                {
                    if (myReader["MobilePhone"] != DBNull.Value)
                    {
                        UserInformation.MobilePhone = myReader["MobilePhone"].ToString();
                    }
                }

                if (string.IsNullOrWhiteSpace(UserInformation.InternalPhone))
                {
                    if (myReader["InternalPhone"] != DBNull.Value)
                    {
                        UserInformation.InternalPhone = myReader["InternalPhone"].ToString();
                    }
                }

            }

            // Closing the reader frees the shared connection for its next command.
            myReader.Close();

            return UserInformation;
        }

        /// <summary>
        /// Runs on its own connection, which the using declaration disposes on return. It gives ""
        /// when no Students row for the username has a non-blank mobile phone; with several such
        /// rows, Top 1 without Order By leaves open which one is returned.
        /// </summary>
        public async Task<string> GetPhoneNumber(string UserName)
        {
            using var LocalSQLDBConnection = await Connect2SQLServerNoErrorHandlingAsync("");

            string Mobilephone = "";

            // This is a fallback when Microsoft Graph is for some reason not working, so we use our databasse instead, this may not be complete.
            string strSQL = "Select Top 1 MobilePhone From Students Where (IsNull(MobilePhone, '') <> '') And (StudieNr = @UserName)";
            SqlCommand SQLCmd = new SqlCommand(strSQL, LocalSQLDBConnection);
            SQLCmd.CommandTimeout = CommandTimeOut;
            SQLCmd.Parameters.AddWithValue("UserName", UserName);
            SqlDataReader myReader = await SQLCmd.ExecuteReaderAsync();
            if (myReader.HasRows)
            {
                myReader.Read();
                Mobilephone = myReader["Mobilephone"].ToString();
            }

            myReader.Close();

            return Mobilephone;
        }

        /// <summary>
        /// Gives one entry per distinct pair of username and mobile phone, so a user with two
        /// different numbers appears twice and a user with no number is left out. An empty list
        /// returns at once without a query, though the connection has already been opened.
        /// </summary>
        public async Task<List<UserInfo>> GetPhoneNumbes(List<string> UserName)
        {
            using var LocalSQLDBConnection = await Connect2SQLServerNoErrorHandlingAsync("");
            List<UserInfo> users = new List<UserInfo> { };
            if (UserName.Count == 0)
                return users;

            // This is a fallback when Microsoft Graph is for some reason not working, so we use our databasse instead, this may not be complete.
            string strSQL = $@"
Select Distinct StudieNr As UserName, MobilePhone
From Students
Where
(IsNull(MobilePhone, '') <> '')
And (StudieNr In ({string.Join(", ", UserName.Select(x => "'" + x.Replace("'", "''") + "'"))}))
";
            // The In list above holds each name in single quotes with its quotes doubled, so
            // O'Neil becomes 'O''Neil'.
            SqlCommand SQLCmd = new SqlCommand(strSQL, LocalSQLDBConnection);
            SQLCmd.CommandTimeout = CommandTimeOut;
            SqlDataReader myReader = await SQLCmd.ExecuteReaderAsync();
            while (myReader.Read())
            {
                // The column is read by the alias UserName that the query gives StudieNr.
                users.Add(new UserInfo { Username = myReader["UserName"].ToString(), MobilePhone = myReader["MobilePhone"].ToString() });
            }

            myReader.Close();

            return users;
        }

        /// <summary>
        /// Mobile phone, private mail and the no-SMS flag come from the user's primary-template
        /// Students row. If the phone or the mail is still blank, one ActivitiesSMSPhoneNumbers row
        /// for the username can replace them. For example, with phone "123" and no mail in
        /// Students, and an Activities row with blank phone and mail "a@b", the result is "123",
        /// "a@b", and DeniedSMS from the Activities row.
        /// </summary>
        public async Task<ContactInfo> GetContactInfo(string UserName)
        {
            using var LocalSQLDBConnection = await Connect2SQLServerNoErrorHandlingAsync("");

            // We need to wrap it in a smarter SQL, as Microsoft.Graph don't allow Lithuainan special chars, while they are the most used
            ContactInfo contactInfo = new ContactInfo();
            // The username goes into the batch text with its quotes doubled. @counter adds up
            // @@ROWCOUNT from each lookup, and the batch returns a row only when at least one
            // lookup found something. In the Activities step a non-blank phone or mail replaces
            // the Students value even where that value is not blank, and DeniedSMS is always taken
            // from it. NULLs are reset to '' or 'False'. The result row is built as dynamic SQL,
            // with quotes in the values doubled again.
            string Str = $@"
DECLARE @MobileNumber NvarChar(100) = ''
Declare @Email NvarChar(100) = ''
Declare @DeniedSMS bit = 'False'
Declare @UserName nVarChar(100) = '{ UserName.Replace("'", "''") }'
Declare @counter int = 0

Select top 1 @MobileNumber = MobilePhone FROM Students where (PrimaryTemplateNumber = TemplateNumber) And (StudieNr = @UserName) And (IsNull(MobilePhone, '') <> '') Order by MobilePhone
Set @counter += @@ROWCOUNT

SELECT top 1 @Email = PrivateMail FROM Students where (PrimaryTemplateNumber = TemplateNumber) And (StudieNr = @UserName) And (IsNull(PrivateMail, '') <> '') Order by PrivateMail
Set @counter += @@ROWCOUNT

SELECT top 1 @DeniedSMS = NeverReceiveSMS FROM Students where (PrimaryTemplateNumber = TemplateNumber) And (StudieNr = @UserName)
Set @counter += @@ROWCOUNT

IF IsNull(@MobileNumber, '') = '' Or IsNull(@Email, '') = ''
Begin
    SELECT Top 1
    @MobileNumber = (Case When IsNull(PhoneNumber, '') = '' Then @MobileNumber Else PhoneNumber End)
    , @Email = (Case When IsNull(Email, '') = '' Then @Email Else Email End)
    , @DeniedSMS = NeverReceiveSMS 
    FROM ActivitiesSMSPhoneNumbers
    Where 
    (UserName = @UserName)

    Set @counter += @@ROWCOUNT
End

If (@MobileNumber Is Null)
	Set @MobileNumber = ''

If (@Email Is Null)
	Set @Email = ''

If (@DeniedSMS Is Null)
	Set @DeniedSMS = 'False'

If (@counter > 0)
Begin
	DECLARE @SQLStr NvarChar(4000) = 'Select ' + '''' + Replace(@MobileNumber, '''', '''''')  + '''' + ' As MobileNumber, ' + '''' + Replace(@Email, '''', '''''') + '''' + ' as Email, Convert(bit, ' + '''' + Convert(NvarChar, @DeniedSMS) + '''' + ') as DeniedSMS'
	Exec (@SQLStr)
End
";
            // The batch runs on this method's own connection, with no parameters, since the
            // username is already inside the text.
            SqlCommand SQLCmd = new SqlCommand(Str, LocalSQLDBConnection);
            SQLCmd.CommandTimeout = CommandTimeOut;
            SqlDataReader myReader = await SQLCmd.ExecuteReaderAsync();
            // When @counter is 0 the batch makes no result set, so a ContactInfo with null phone
            // and mail and DeniedSMS false is returned.
            if (myReader.HasRows)
            {
                myReader.Read();
                // The cast to bool holds because the batch converts DeniedSMS to bit before
                // returning it.
                contactInfo = new ContactInfo { 
                    PhoneNumber = myReader["MobileNumber"].ToString(),
                    Email = myReader["Email"].ToString(), 
                    DeniedSMS = (bool)myReader["DeniedSMS"]
                };
            }

            myReader.Close();

            return contactInfo;
        }

        // In a multi-tenant environment, you may want to limit access to only a single AdminSystem. This code picks up what AdminSystems a username belongs to
        public async Task<List<UMS.Common.AdminSystems>> GetAdminSystems(string Username)
        {
            // Gives each distinct non-null AdminSystems_ID stored for the username, or an empty
            // list when there are none. The connection, command and reader are all disposed by
            // their using blocks.
            List<UMS.Common.AdminSystems> AdminSystemsList = new List<UMS.Common.AdminSystems> { };
            using (SqlConnection LocalSQLDBConnection = await Connect2SQLServerNoErrorHandlingAsync(""))
            {

                string SQLStr = "SELECT DISTINCT AdminSystems_ID FROM Students WHERE StudieNr = @Username And AdminSystems_ID Is Not Null";
                using (SqlCommand SQLCmd = new SqlCommand(SQLStr, LocalSQLDBConnection))
                {
                    SQLCmd.CommandTimeout = CommandTimeOut;
                    // A null username is sent as an empty string.
                    SQLCmd.Parameters.AddWithValue("Username", Username ?? "");
                    using (SqlDataReader myReader = await SQLCmd.ExecuteReaderAsync())
                    {
                        while (myReader.Read())
                        {
                            // This is an unboxing cast, so the column's value must come back as
                            // the enum's underlying type, or the cast throws InvalidCastException.
                            AdminSystemsList.Add((UMS.Common.AdminSystems)myReader["AdminSystems_ID"]);
                        }
                    }
                }

            }

            return AdminSystemsList;
        }

        /// <summary>
        /// Builds four forms of the number: as given, after SMSStripLocalCountryCode, with "+"
        /// before it and with "00" before it. For example, "4512345678" also becomes "+4512345678"
        /// and "004512345678". A primary-template Students row matches when its phone, mobile or
        /// internal number, with spaces removed, equals any of these forms; other separators are
        /// not removed. Only the first row is read, and ("", "") is returned when nothing matches.
        /// </summary>
        public async Task<Tuple<string, string>> GetUsernameAndDomainFromMobilePhoneNumber(string MobileNumber)
        {
            string UserName = "";
            string Domain = "";
            string StrippedPhoneNumber = MobileNumber;
            string CountryCodedPhoneNumberPlus = "+" + MobileNumber;
            string CountryCodedPhoneNumber00 = "00" + MobileNumber;

            // Strip local code (00370, +370 for Lithuania)
            StrippedPhoneNumber = SMSStripLocalCountryCode(StrippedPhoneNumber, false);

            // Query for tenant by Mobile Phone
            string SQLStr = @"
SELECT Distinct StudieNr As Username, UserDomain 
FROM Students 
Where 
(PrimaryTemplateNumber = TemplateNumber)
And ( 
(Replace(PhoneNumber, ' ', '') In (@MobileNumber, @StrippedPhoneNumber, @CountryCodedPhoneNumberPlus, @CountryCodedPhoneNumber00)) 
Or (Replace(MobilePhone, ' ', '') In (@MobileNumber, @StrippedPhoneNumber, @CountryCodedPhoneNumberPlus, @CountryCodedPhoneNumber00)) 
Or (Replace(InternalPhone, ' ', '') In (@MobileNumber, @StrippedPhoneNumber, @CountryCodedPhoneNumberPlus, @CountryCodedPhoneNumber00)) 
) 
";
            // The connection is disposed by the using block after the reader has been closed.
            using (SqlConnection LocalSQLDBConnection = await Connect2SQLServerNoErrorHandlingAsync(""))
            {
                SqlCommand SQLCmd = new SqlCommand(SQLStr, LocalSQLDBConnection);
                SQLCmd.CommandTimeout = CommandTimeOut;
                // A null number is sent as ""; the "+" and "00" forms never hold null, since
                // concatenation turns null into "".
                SQLCmd.Parameters.AddWithValue("MobileNumber", MobileNumber ?? "");
                SQLCmd.Parameters.AddWithValue("StrippedPhoneNumber", StrippedPhoneNumber ?? "");
                SQLCmd.Parameters.AddWithValue("CountryCodedPhoneNumberPlus", CountryCodedPhoneNumberPlus);
                SQLCmd.Parameters.AddWithValue("CountryCodedPhoneNumber00", CountryCodedPhoneNumber00);
                SqlDataReader myReader = await SQLCmd.ExecuteReaderAsync();
                if (myReader.HasRows)
                {
                    myReader.Read();
                    UserName = myReader["UserName"].ToString();
                    Domain = myReader["UserDomain"].ToString();
                }

                myReader.Close();
            }

            return new (UserName, Domain);
        }

        // Get the root domain for a specific domain
        public string GetRootDomain(string DomainDNS)
        {
            var DomainAccount = GetDomainAccount(DomainDNS);
            if (DomainAccount != null)
            {
                var Context = new System.DirectoryServices.ActiveDirectory.DirectoryContext(System.DirectoryServices.ActiveDirectory.DirectoryContextType.Domain, DomainAccount.Domain, DomainAccount.Domain + @"\" + DomainAccount.Username, DomainAccount.Password);
                using var DomainObject = System.DirectoryServices.ActiveDirectory.Domain.GetDomain(Context);
                using var ForestObject = DomainObject.Forest;
                using var RootDomainObject = ForestObject.RootDomain;
                return RootDomainObject.Name;
            }
            else
                throw new UMS.UMSException("No service account for this domain " + DomainDNS, UMS.UMSExceptionCode.NoServiceAccountForDomain);
        }

        // Used for connecting to Active Directory using service accounts. We do this so we can test if a user is allowed to login for example. They have the permissions to do that task.
        public DirectoryEntry Connect2Domain(string Domain)
        {
            // With a blank domain, binds anonymously to RootDSE to read the default naming
            // context, then returns an entry for it bound with the process's own credentials.
            // Otherwise the entry binds with the domain's service account. The returned
            // DirectoryEntry is not disposed here; the caller owns it.
            if (string.IsNullOrWhiteSpace(Domain))
            {
                // Find local Active Directory Database
                var RootDSE = new DirectoryEntry("LDAP://RootDSE", null, null, AuthenticationTypes.Anonymous);

                var ADActiveDirectoryRoot = RootDSE.Properties["defaultNamingContext"].Value.ToString();
                // RootDSE is closed once the naming context has been read, so only the returned
                // entry stays open.
                RootDSE.Close();
                return new DirectoryEntry("LDAP://" + ADActiveDirectoryRoot);
            }
            else
            {
                // Get Service Account
                var DomainAccount = GetDomainAccount(Domain);
                if (DomainAccount != null)
                    return new DirectoryEntry("LDAP://" + DomainAccount.Domain, $"{DomainAccount.Domain}\\{DomainAccount.Username}", DomainAccount.Password);
                else
                    throw new UMS.UMSException("No service account for this domain " + Domain, UMS.UMSExceptionCode.NoServiceAccountForDomain);
            }
        }

        /// <summary>
        /// Splits the rows into consecutive lists of chunkSize in table order, with the rest in the
        /// last list: 10 rows with size 4 give lists of 4, 4 and 2. An empty table gives an empty
        /// list. chunkSize must be positive, since the loop counter moves by it.
        /// </summary>
        public static List<List<System.Data.DataRow>> ChunkifyDataTable(System.Data.DataTable table, int chunkSize)
        {
            var rows = table.AsEnumerable();

            List<List<System.Data.DataRow>> chunks = new List<List<System.Data.DataRow>>();
            for (int i = 0; i < table.Rows.Count; i += chunkSize)
            {
                chunks.Add(rows.Skip(i).Take(Math.Min(table.Rows.Count - i, chunkSize)).ToList());
            }

            return chunks;
        }

        /// <summary>
        /// Same split for any sequence. Count() and Skip enumerate the source again on each pass,
        /// so the sequence must give the same items in the same order every time it is enumerated.
        /// </summary>
        public static List<List<T>> ChunkifyIEnumerable<T>(IEnumerable<T> lst, int chunkSize)
        {
            List<List<T>> chunks = new List<List<T>>();
            for (int i = 0; i < lst.Count(); i += chunkSize)
            {
                chunks.Add(lst.Skip(i).Take(Math.Min(lst.Count() - i, chunkSize)).ToList());
            }

            return chunks;
        }

        /// <summary>
        /// Same split for a List; the chunk lists are new, but they hold the same item references
        /// as the source.
        /// </summary>
        public static List<List<T>> ChunkifyList<T>(List<T> lst, int chunkSize)
        {
            List<List<T>> chunks = new List<List<T>>();
            for (int i = 0; i < lst.Count; i += chunkSize)
            {
                chunks.Add(lst.Skip(i).Take(Math.Min(lst.Count - i, chunkSize)).ToList());
            }

            return chunks;
        }


        /// <summary>
        /// Reads DatabaseVersion from the first row on the shared connection and gives "" when the
        /// table is empty; no CommandTimeout is set, so the command uses the default one.
        /// </summary>
        public async Task<string> GetDatabaseVersion()
        {
            string SQLStr = "Select DatabaseVersion From dbo.Table_DatabaseInformation";
            SqlCommand SQLCmd = new SqlCommand(SQLStr, SQLDBConnection);
            SqlDataReader myReader = await SQLCmd.ExecuteReaderAsync();
            if (!myReader.HasRows)
            {
                myReader.Close();
                return "";
            }

            myReader.Read();
            string VersionNumber = myReader["DatabaseVersion"].ToString();

            myReader.Close();

            return VersionNumber;
        }

        public string GetBackendVersion()
        {
            // The Wow6432Node view is tried first; a null or empty result falls through to the
            // native Uninstall key, and null is returned when neither matches.
            string Version = GetUMSBackendInstalledVersion(@"Software\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall");
            if (String.IsNullOrEmpty(Version))
            {
                Version = GetUMSBackendInstalledVersion(@"Software\Microsoft\Windows\CurrentVersion\Uninstall");
            }

            return Version;
        }

        // Get the current installed version of the UMS Backend
        private string GetUMSBackendInstalledVersion(String RegPath)
        {
            using RegistryKey hklmKey = Registry.LocalMachine.OpenSubKey(RegPath);
            // OpenSubKey gives null when the path does not exist, so that view is skipped and null
            // is returned.
            if (hklmKey != null)
            {
                String[] subKeyNames = hklmKey.GetSubKeyNames();
                foreach (String subKeyName in subKeyNames)
                {
                    using RegistryKey subKey = hklmKey.OpenSubKey(subKeyName);
                    object DisplayName = subKey.GetValue("DisplayName");
                    String PublisherName = Convert.ToString(subKey.GetValue("Publisher"));
                    // Convert.ToString turns a missing DisplayName or Publisher into "", so such
                    // subkeys simply fail to match. Both the expected display name and the
                    // publisher must match, ignoring case, and the first matching subkey wins.
                    if (Convert.ToString(DisplayName).Equals("user management system", StringComparison.OrdinalIgnoreCase) && PublisherName.Equals("dallefen", StringComparison.OrdinalIgnoreCase))
                    {
                        // A missing DisplayVersion gives "", which the caller treats as not found
                        // and so tries the other view.
                        return Convert.ToString(subKey.GetValue("DisplayVersion"));
                    }
                }
            }

            return null;
        }

        // Get the installation date for the UMS Backend
        public DateTime? GetBackendInstallDate()
        {
            // As with the version, the Wow6432Node view is tried first and the native key only
            // when it gives no date.
            var InstallDate = GETUMSBackendInstalledDate(@"Software\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall");
            if (!InstallDate.HasValue)
            {
                InstallDate = GETUMSBackendInstalledDate(@"Software\Microsoft\Windows\CurrentVersion\Uninstall");
            }

            return InstallDate;
        }

        // Get the installation date for the UMS Backend
        private DateTime? GETUMSBackendInstalledDate(String RegPath)
        {
            using RegistryKey hklmKey = Registry.LocalMachine.OpenSubKey(RegPath);
            if (hklmKey != null)
            {
                String[] subKeyNames = hklmKey.GetSubKeyNames();
                foreach (String subKeyName in subKeyNames)
                {
                    using RegistryKey subKey = hklmKey.OpenSubKey(subKeyName);
                    object DisplayName = subKey.GetValue("DisplayName");
                    String PublisherName = Convert.ToString(subKey.GetValue("Publisher"));
                    if (Convert.ToString(DisplayName).Equals("user management system", StringComparison.OrdinalIgnoreCase) && PublisherName.Equals("dallefen", StringComparison.OrdinalIgnoreCase))
                    {
                        // InstallDate must be an eight-digit year-month-day string; ParseExact
                        // throws FormatException for any other format. A matching subkey without
                        // the value stops the scan and gives null.
                        if (subKey.GetValue("InstallDate") != null)
                            return DateTime.ParseExact(subKey.GetValue("InstallDate").ToString(), "yyyyMMdd", null);
                        else
                            return null;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Updates every row of InstalledProducts, since the statement has no Where clause. A
        /// missing version is stored as "" and a missing date as NULL.
        /// </summary>
        public async Task UpdateBackendVersion()
        {
            var Version = GetBackendVersion();
            var InstallDate = GetBackendInstallDate();

            string SQLStr = "Update InstalledProducts Set BackendVersion = @Version, BackendInstallDate = @InstallDate";
            SqlCommand SQLCmd = new SqlCommand(SQLStr, SQLDBConnection);
            SQLCmd.Parameters.AddWithValue("Version", (Version == null ? "" : Version));
            SQLCmd.Parameters.AddWithValue("InstallDate", (InstallDate.HasValue ? InstallDate.Value : (object)DBNull.Value));

            await SQLCmd.ExecuteNonQueryAsync();
        }
        public string GetFrontendVersion()
        {
            string Version = GetUMSFrontendInstalledVersion(@"Software\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall");
            // Unlike the backend lookup, a whitespace-only version also falls through to the
            // native key.
            if (String.IsNullOrWhiteSpace(Version))
            {
                Version = GetUMSFrontendInstalledVersion(@"Software\Microsoft\Windows\CurrentVersion\Uninstall");
            }

            return Version;
        }

        // Get the current installed version of the UMS Frontend
        private string GetUMSFrontendInstalledVersion(String RegPath)
        {
            using RegistryKey hklmKey = Registry.LocalMachine.OpenSubKey(RegPath);
            if (hklmKey != null)
            {
                String[] subKeyNames = hklmKey.GetSubKeyNames();
                foreach (String subKeyName in subKeyNames)
                {
                    using RegistryKey subKey = hklmKey.OpenSubKey(subKeyName);
                    string DisplayName = subKey.GetValue("DisplayName")?.ToString();
                    string PublisherName = subKey.GetValue("Publisher")?.ToString();
                    // Subkeys without a display name or publisher are skipped before comparing.
                    // This comparison ignores case using the current culture, while the date
                    // lookup below ignores case ordinally.
                    if ((DisplayName != null) && (PublisherName != null))
                    {
                        if (DisplayName.Equals("ums academic web", StringComparison.CurrentCultureIgnoreCase) && PublisherName.Equals("dallefen", StringComparison.CurrentCultureIgnoreCase))
                        {
                            return subKey.GetValue("DisplayVersion").ToString();
                        }
                    }
                }
            }

            return null;
        }

        // Get the installation date for the UMS Frontend
        public DateTime? GetFrontendInstallDate()
        {
            // The date is found by the same two-view order as the frontend version.
            var InstallDate = GETUMSFrontendInstalledDate(@"Software\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall");
            if (!InstallDate.HasValue)
            {
                InstallDate = GETUMSFrontendInstalledDate(@"Software\Microsoft\Windows\CurrentVersion\Uninstall");
            }

            return InstallDate;
        }

        // Get the installation date for the UMS Frontend
        private DateTime? GETUMSFrontendInstalledDate(String RegPath)
        {
            using RegistryKey hklmKey = Registry.LocalMachine.OpenSubKey(RegPath);
            if (hklmKey != null)
            {
                String[] subKeyNames = hklmKey.GetSubKeyNames();
                foreach (String subKeyName in subKeyNames)
                {
                    using RegistryKey subKey = hklmKey.OpenSubKey(subKeyName);
                    object DisplayName = subKey.GetValue("DisplayName");
                    String PublisherName = Convert.ToString(subKey.GetValue("Publisher"));
                    if (Convert.ToString(DisplayName).Equals("ums academic web", StringComparison.OrdinalIgnoreCase) && PublisherName.Equals("dallefen", StringComparison.OrdinalIgnoreCase))
                    {
                        // Same yyyyMMdd parse as the backend date, so a value in any other format
                        // throws FormatException.
                        if (subKey.GetValue("InstallDate") != null)
                            return DateTime.ParseExact(subKey.GetValue("InstallDate").ToString(), "yyyyMMdd", null);
                        else
                            return null;
                    }
                }
            }

            return null;
        }
       /// <summary>
       /// Writes to the frontend columns of every InstalledProducts row, with "" for a missing
       /// version and NULL for a missing date.
       /// </summary>
       public async Task UpdateFrontendVersion()
        {
            var Version = GetFrontendVersion();
            var InstallDate = GetFrontendInstallDate();

            string SQLStr = "Update InstalledProducts Set FrontendVersion = @Version, FrontendInstallDate = @InstallDate";
            SqlCommand SQLCmd = new SqlCommand(SQLStr, SQLDBConnection);
            SQLCmd.Parameters.AddWithValue("Version", (Version == null ? "" : Version));
            SQLCmd.Parameters.AddWithValue("InstallDate", (InstallDate.HasValue ? InstallDate.Value : (object)DBNull.Value));
            await SQLCmd.ExecuteNonQueryAsync();
        }
        public string GetGuardianVersion()
        {
            string Version = GetUMSGuardianInstalledVersion(@"Software\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall");
            // A null or whitespace result from the Wow6432Node view falls through to the native
            // key.
            if (String.IsNullOrWhiteSpace(Version))
            {
                Version = GetUMSGuardianInstalledVersion(@"Software\Microsoft\Windows\CurrentVersion\Uninstall");
            }

            return Version;
        }

        // Get the current installed version of the UMS Guardian
        private string GetUMSGuardianInstalledVersion(String RegPath)
        {
            using RegistryKey hklmKey = Registry.LocalMachine.OpenSubKey(RegPath);
            if (hklmKey != null)
            {
                String[] subKeyNames = hklmKey.GetSubKeyNames();
                foreach (String subKeyName in subKeyNames)
                {
                    using RegistryKey subKey = hklmKey.OpenSubKey(subKeyName);
                    string DisplayName = subKey.GetValue("DisplayName")?.ToString();
                    string PublisherName = subKey.GetValue("Publisher")?.ToString();
                    if ((DisplayName != null) && (PublisherName != null))
                    {
                        // The Guardian entry matches on its own display name and the same
                        // publisher, ignoring case with current-culture rules.
                        if (DisplayName.Equals("UMS Guardian Websetup", StringComparison.CurrentCultureIgnoreCase) && PublisherName.Equals("dallefen", StringComparison.CurrentCultureIgnoreCase))
                        {
                            return subKey.GetValue("DisplayVersion").ToString();
                        }
                    }
                }
            }

            return null;
        }

        // Get the installation date for the UMS Guardian
        public DateTime? GetGuardianInstallDate()
        {
            // The Wow6432Node view is tried first, then the native key.
            var InstallDate = GETUMSGuardianInstalledDate(@"Software\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall");
            if (!InstallDate.HasValue)
            {
                InstallDate = GETUMSGuardianInstalledDate(@"Software\Microsoft\Windows\CurrentVersion\Uninstall");
            }

            return InstallDate;
        }

        // Get the installation date for the UMS Guardian
        private DateTime? GETUMSGuardianInstalledDate(String RegPath)
        {
            using RegistryKey hklmKey = Registry.LocalMachine.OpenSubKey(RegPath);
            if (hklmKey != null)
            {
                String[] subKeyNames = hklmKey.GetSubKeyNames();
                foreach (String subKeyName in subKeyNames)
                {
                    using RegistryKey subKey = hklmKey.OpenSubKey(subKeyName);
                    object DisplayName = subKey.GetValue("DisplayName");
                    String PublisherName = Convert.ToString(subKey.GetValue("Publisher"));
                    if (Convert.ToString(DisplayName).Equals("UMS Guardian Websetup", StringComparison.OrdinalIgnoreCase) && PublisherName.Equals("dallefen", StringComparison.OrdinalIgnoreCase))
                    {
                        // A matching subkey without InstallDate gives null at once, and the scan
                        // does not go on to other subkeys.
                        if (subKey.GetValue("InstallDate") != null)
                            return DateTime.ParseExact(subKey.GetValue("InstallDate").ToString(), "yyyyMMdd", null);
                        else
                            return null;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Writes to the Guardian columns of every InstalledProducts row on the shared connection,
        /// with "" for a missing version and NULL for a missing date.
        /// </summary>
        public async Task UpdateGuardianVersion()
        {
            var Version = GetGuardianVersion();
            var InstallDate = GetGuardianInstallDate();

            string SQLStr = "Update InstalledProducts Set GuardianVersion = @Version, GuardianInstallDate = @InstallDate";
            SqlCommand SQLCmd = new SqlCommand(SQLStr, SQLDBConnection);
            SQLCmd.Parameters.AddWithValue("Version", (Version == null ? "" : Version));
            SQLCmd.Parameters.AddWithValue("InstallDate", (InstallDate.HasValue ? InstallDate.Value : (object)DBNull.Value));

            await SQLCmd.ExecuteNonQueryAsync();
        }
    }
}
