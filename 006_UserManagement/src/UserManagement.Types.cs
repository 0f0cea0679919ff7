using System.Data;
using System.DirectoryServices;
using Microsoft.Data.SqlClient;

namespace UserManagement
{
    /// <summary>A user's address and phone numbers (GetUserInformation).</summary>
    public class UserInformation
    {
        public string AfgangsDato { get; set; }
        public string City { get; set; }
        public string PostalCode { get; set; }
        public string Area { get; set; }
        public string Street { get; set; }
        public string PhoneNumber { get; set; }
        public string MobilePhone { get; set; }
        public string InternalPhone { get; set; }
    }

    /// <summary>A user's mobile phone (GetPhoneNumbes).</summary>
    public class UserInfo
    {
        public string Username { get; set; }
        public string MobilePhone { get; set; }
    }

    /// <summary>How to reach a user (GetContactInfo).</summary>
    public class ContactInfo
    {
        public string PhoneNumber { get; set; }
        public string Email { get; set; }
        public bool DeniedSMS { get; set; }
    }

    public partial class UserManagement
    {
        /// <summary>The command-line parameter that picks one instance of the ini-files file: /IniFile:name.</summary>
        public string IniFileParameterName = "IniFile";
        /// <summary>The ini-files file (JSON) beside the program.</summary>
        public string IniFilesName = "IniFiles.json";
        /// <summary>How many instances a program runs at once when the ini-files file sets no concurrency for it.</summary>
        public int MaxConcurrency = Environment.ProcessorCount;

        /// <summary>One batch of GeneratePassword(List): the users' rows, their templates' password settings and the passwords made.</summary>
        private class PasswordBatchContext
        {
            public UserManagement Owner;
            public bool ResetPassword;
            public List<KeyValuePair<string, string>> Passwords;
            public SqlConnection LocalSQLDBConnection2;
            public DataSet TempDatasetUsers;
            public DataSet TempDatasetTemplates;
            public SqlDataAdapter da;
            // The rows of a chunk run at once but share one connection, which takes one command at a time.
            private readonly SemaphoreSlim ConnectionLock = new(1, 1);

            /// <summary>Creates (or takes the initial) password of one user row by its primary template's settings.</summary>
            public async Task CreatePasswordForRow(DataRow Row)
            {
                DataRow Settings = TempDatasetTemplates.Tables[0].AsEnumerable().FirstOrDefault(x => x["Template"].ToString() == Row["PrimaryTemplate"].ToString());
                if (Settings == null)
                {
                    return;
                }
                DataTable Table = Row.Table.Clone();
                Table.ImportRow(Row);

                string Password;
                await ConnectionLock.WaitAsync();
                try
                {
                    Password = await Owner.CreatePassword(Settings, Table, ResetPassword, LocalSQLDBConnection2);
                }
                finally
                {
                    ConnectionLock.Release();
                }
                lock (Passwords)
                {
                    Passwords.Add(new KeyValuePair<string, string>(Row["Username"].ToString(), Password));
                }
            }
        }

        /// <summary>The state of one merge letter: the template text being searched and the text being built for the current user.</summary>
        private class MergeLetterState
        {
            public string HTMLCodeDummy;
            public string HTMLCodeFind;
            public string ReplaceWithEmptyString;
            public string UserName;

            /// <summary>Whether the template holds the tag; the tag is taken out of the searched text, so later column tags don't match inside it.</summary>
            public bool TagInStr(string Tag)
            {
                if (!HTMLCodeFind.Contains(Tag))
                {
                    return false;
                }
                HTMLCodeFind = HTMLCodeFind.Replace(Tag, "");
                return true;
            }
        }

        /// <summary>The current user's row (and AD user) of a merge letter.</summary>
        private class UserRowContext
        {
            public MergeLetterState State;
            public DataRow Row;
            public SearchResult User;

            /// <summary>The column's value, "" when missing or blank; HTML-escaped unless Escape is false (dates and IDs).</summary>
            public string GetRowStr(string Column, bool Escape = true)
            {
                if (Row[Column] == DBNull.Value || string.IsNullOrWhiteSpace(Row[Column].ToString()))
                {
                    return "";
                }
                return Escape ? HtmlEscape(Row[Column].ToString()) : Row[Column].ToString();
            }

            /// <summary>Replaces the tag with the AD user's property (HTML-escaped when Escape), or with the empty value.</summary>
            public void SetHTMLCodeDummyValue(string Tag, string ADProperty, bool Escape)
            {
                string Value = "";
                if (User != null && User.Properties[ADProperty].Count > 0)
                {
                    Value = User.Properties[ADProperty][0].ToString();
                    if (Escape)
                    {
                        Value = HtmlEscape(Value);
                    }
                }
                State.HTMLCodeDummy = State.HTMLCodeDummy.Replace(Tag, !string.IsNullOrWhiteSpace(Value) ? Value : State.ReplaceWithEmptyString);
            }

            private static string HtmlEscape(string Value)
            {
                return Value.Replace("<", "&lt;").Replace(">", "&gt;");
            }
        }
    }
}
