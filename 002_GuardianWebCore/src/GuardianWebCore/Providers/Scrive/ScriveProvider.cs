using System;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using GuardianWebCore.Models;
using Microsoft.Data.SqlClient;
using UMS;

namespace GuardianWebCore.Providers.Scrive
{
    /// <summary>
    /// Provides functionality for looking up and linking users by their MitID identifier and for validating CPR numbers
    /// </summary>
    /// <remarks>The ScriveProvider static class encapsulates database access logic for looking up usernames
    /// associated with specific IDs and login types. It uses parameterized SQL queries to prevent SQL injection.</remarks>
    public static class ScriveProvider
    {
        public static async Task<string> MitIDGetUserNameFromDB(Guid ID, Models.LoginType loginType)
        {
            string Username = null;
            using (SqlConnection localSQLDBConnection = await SQLFunctions.Connect())
            {
                string sqlq = @"
Select UserName
From PAP_Users_LoginOptions
Join PAP_Users on PAP_Users.ID = PAP_Users_LoginOptions.PAP_Users_ID
Where
ExternalId = @ExternalId
And LoginOption = @LoginType
";
                SqlCommand cmd = new SqlCommand(sqlq, localSQLDBConnection);
                cmd.Parameters.AddWithValue("ExternalId", ID);
                cmd.Parameters.AddWithValue("LoginType", (int)loginType);

                using (var reader = await cmd.ExecuteReaderAsync())
                {
                    if (reader.HasRows)
                    {
                        reader.Read();
                        Username = reader["UserName"].ToString();
                    }
                    reader.Close();
                }
            }
            return Username;
        }

        public static async Task MitIDInsert(Guid ID, string CPR)
        {
            using (SqlConnection localSQLDBConnection = await SQLFunctions.Connect())
            {
                string sqlq = @"
--Declare @CPR NvarChar(100) = ''
--Declare @MitID uniqueidentifier = ''

If (Exists(Select ID From PAP_Users Where MitID = @MitID))
Begin
    Select ID From PAP_Users Where (MitID = @MitID)
    return
End

Declare @PAPID int = (Select ID From PAP_Users Where CivilRegistrationNumber = @CPR And CivilRegistrationNumber Is Not Null)
if (@PAPID Is Null)
    return


Update PAP_Users Set MitID = @MitID Where ID = @PAPID

Select @PAPID As PAPID
";
                SqlCommand cmd = new SqlCommand(sqlq, localSQLDBConnection);
                cmd.Parameters.AddWithValue("CPR", CPR);
                cmd.Parameters.AddWithValue("MitID", ID);

                var res = await cmd.ExecuteScalarAsync();

                if (res == null || res == DBNull.Value)
                {
                    throw new UMSException("No users found with that CPR number!", UMSExceptionCode.UserNotFound);
                }
            }
        }

        /// <summary>
        /// Validates a Danish CPR number.
        /// Format: DDMMYYXXXX (10 digits)
        /// 
        /// - First 6 digits: Date of birth (DDMMYY)
        /// - Last 4 digits: Sequence number (not verified here)
        /// </summary>
        public static bool IsValidCPR(string cpr)
        {
            // Check correct length
            if (cpr.Length != 10)
                return false;

            // Check that all characters are digits
            if (!long.TryParse(cpr, out _))
                return false;

            // Split into date part
            int day = int.Parse(cpr.Substring(0, 2));
            int month = int.Parse(cpr.Substring(2, 2));
            int year = int.Parse(cpr.Substring(4, 2));

            // Basic validation for day/month
            if (day < 1 || day > 31 || month < 1 || month > 12)
                return false;

            // Check that a date can be formed from DDMMYY.
            if (!DateTime.TryParseExact(
                    $"{day:D2}{month:D2}{year:D2}",
                    "ddMMyy",
                    null,
                    DateTimeStyles.None,
                    out _))
            {
                // Try 1900s
                if (!DateTime.TryParseExact(
                        $"{day:D2}{month:D2}{(year + 1900):D2}",
                        "ddMMyyyy",
                        null,
                        DateTimeStyles.None,
                        out _))
                {
                    return false;
                }
            }

            return true;
        }
    }

}
