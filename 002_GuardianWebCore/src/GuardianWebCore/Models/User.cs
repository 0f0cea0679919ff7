/*
 * Two user shapes. OtherUser is a summary that picks a display name, and User is an account model
 * that fills itself from the Pap_Users table. GetUserAsync opens a connection through
 * SQLFunctions.Connect, runs a query by user name and copies the columns into the instance's own
 * properties. Callers therefore construct an empty User, await GetUserAsync, and only then read
 * its properties. ShownName depends on FullName, which in turn depends on GivenName.
 */
using GuardianWebCore.Providers;
using System.ComponentModel.DataAnnotations;
using UMS;
using UMS.Common;

namespace GuardianWebCore.Models
{
    public class OtherUser
    {
        public int ID { get; set; }
        public string UserName { get; set; }
        public string GivenName { get; set; }
        public string SurName { get; set; }
        public string Email { get; set; }
        public string PhoneNumber { get; set; }
        public bool IsAdmin { get; set; }
        public List<string> GroupingCodes { get; set; }

        public string FullName
        {
            get
            {
                // Only a null GivenName is skipped; an empty GivenName still adds a leading space,
                // so "" and "Doe" give " Doe". If both names are null, the result is null.
                if (GivenName == null)
                    return SurName;
                return $"{GivenName} {SurName}";
            }
        }

        [UIHint("ShownName")]
        public string ShownName
        {
            get
            {
                // The order sets the fallback: the first field that is not null, empty or
                // whitespace wins. A user with no name but with an email shows the email, and if
                // all four are blank the result is null.
                string[] nameFields = new string[]
                {
                    FullName,
                    Email,
                    PhoneNumber,
                    UserName,
                };

                return nameFields.Where(e => !string.IsNullOrWhiteSpace(e)).FirstOrDefault();
            }
        }
    }
    public class User
    {
        public int ID { get; set; }
        [Display(Name = "Brugernavn")]
        public string Username { get; set; }
        [Display(Name = "Fornavn")]
        public string GivenName { get; set; }
        [Display(Name = "Efternavn")]
        public string SurName { get; set; }
        [DataType(DataType.Password)]
        public string Password { get; set; }
        public int WebsiteID { get; set; }
        public string Email { get; set; }
        public string OldEmail { get; set; }
        [Display(Name = "Mobil nummer")]
        public string MobilePhone { get; set; }
        public string OldMobilePhone { get; set; }
        public LanguageTypes LanguageID { get; set; }
        public string PasswordExpires { get; set; }
        [Display(Name = "Kommentar")]
        public string Comment { get; set; }
        /// <summary>
        /// GetUserAsync never fills these lists, LoginOptions, WebsiteID or the MitID fields, so
        /// they keep whatever the caller set, or their defaults.
        /// </summary>
        public List<GroupingCode> MunicipalCode { get; set; }
        public List<string> ViewAllUsersDBFieldValues { get; set; }
        [Display(Name = "MitID UUID")]
        public string? MitIDExternalId { get; set; }
        [Display(Name = "MitID Erhverv UUID")]
        public string? MitIDErhvervExternalId { get; set; }
        [Display(Name = "Er Administrator")]
        public bool IsAdmin { get; set; }
        public List<UserLoginOptions> LoginOptions { get; set; }

        public User() { }

        /// <summary>
        /// Fills this instance in place instead of returning a user. If no row matches, every
        /// property keeps its previous value; if several rows match, the last one read wins.
        /// </summary>
        public async Task GetUserAsync(string username)
        {
            string sqlq = @"
SELECT ID, UserName, Password, PasswordExpires, MobilePhone, OldMobilePhone, OldEmail, Email, LanguageID, GivenName, SurName, IsAdmin, Comment
FROM Pap_Users
WHERE
UserName = @username
";
            using (var _localSQLDBConnection = await SQLFunctions.Connect())
            {
                var cmd = new Microsoft.Data.SqlClient.SqlCommand(sqlq, _localSQLDBConnection);
                // The user name is bound as a parameter instead of being pasted into the SQL text.
                cmd.Parameters.AddWithValue("@username", username);

                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // The direct casts of ID, LanguageID and IsAdmin throw on a NULL column.
                        // The string columns go through ToString, which turns a NULL into an empty
                        // string.
                        ID = (int)reader["ID"];
                        Username = reader["UserName"].ToString();
                        Password = reader["Password"].ToString();
                        MobilePhone = reader["MobilePhone"].ToString();
                        OldMobilePhone = reader["OldMobilePhone"].ToString();
                        Email = reader["Email"].ToString();
                        OldEmail = reader["OldEmail"].ToString();
                        // Unboxing requires the column's boxed value to have LanguageTypes'
                        // underlying type; a number with no matching enum member still converts
                        // without error.
                        LanguageID = (LanguageTypes)reader["LanguageID"];
                        PasswordExpires = reader["PasswordExpires"].ToString();
                        GivenName = reader["GivenName"].ToString();
                        SurName = reader["SurName"].ToString();
                        IsAdmin = (bool)reader["IsAdmin"];
                        Comment = reader["Comment"].ToString();
                    }
                }
            }
        }
    }
}
