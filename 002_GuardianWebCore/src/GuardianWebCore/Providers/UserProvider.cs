/*
 * Caches users loaded from a two-result-set SQL query and returns the cached users who share at
 * least one grouping code with a given user. Initialize and GetOtherUsers both call
 * RefreshPapUsers first, which skips reloading while the last load is under 30 minutes old. The
 * first result set gives one user per row; the second pairs user IDs with codes.
 */
using GuardianWebCore.Models;
using Microsoft.Data.SqlClient;
using System.Data;
using UMS.Data.Controllers;

namespace GuardianWebCore.Providers
{
    public static class UserProvider
    {
        private static List<OtherUser> _papUsers = new();
        private static DateTime _lastUpdate = DateTime.MinValue;

        public static async Task Initialize()
        {
            await RefreshPapUsers();
        }

        private static async Task RefreshPapUsers()
        {
            // _lastUpdate starts at DateTime.MinValue, so the first call always loads. A load at
            // 10:00 makes calls before 10:30 return early.
            if (_lastUpdate.AddMinutes(30) >= DateTime.Now) return;
            using (var conn = await SQLFunctions.Connect())
            {
                string sql = Properties.Resources.GetPapUsers;
                SqlCommand cmd = new(sql, conn);
                DataSet ds = new ();
                SqlDataAdapter da = new(cmd);
                da.Fill(ds);
                List<OtherUser> users = new();
                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    users.Add(new OtherUser()
                    {
                        ID = (int)row["ID"],
                        UserName = row.SafeGetString("UserName"),
                        GivenName = row.SafeGetString("GivenName"),
                        SurName = row.SafeGetString("SurName"),
                        Email = row.SafeGetString("Email"),
                        PhoneNumber = row.SafeGetString("MobilePhone"),
                        IsAdmin = (bool)row["IsAdmin"],
                        GroupingCodes = new List<string>()
                    });
                }
                // Each row adds one code to the user with that ID; rows whose ID matches no user
                // are ignored.
                foreach (DataRow reader in ds.Tables[1].Rows)
                {
                    var user = users.FirstOrDefault(u => u.ID == (int)reader["ID"]);
                    user?.GroupingCodes.Add(reader["Code"] as string);
                }
                // The field is replaced only after the new list is fully built.
                _papUsers = users;
                _lastUpdate = DateTime.Now;
               
            }

        }

        
        public static async Task<List<OtherUser>> GetOtherUsers(User user)
        {
            await RefreshPapUsers();
            List<string> myGroupCodes = GetUsersGroupCodes(user);
            // The given user is included in the result when they have any code.
            return _papUsers.Where(otherUser => myGroupCodes.Intersect(otherUser.GroupingCodes).Any()).ToList();
        }

        private static List<string> GetUsersGroupCodes(User user)
        {
            var graphic = _papUsers.FirstOrDefault(u => u.ID == user.ID);
            // A user missing from the cache gets no codes, so GetOtherUsers returns an empty list.
            return graphic?.GroupingCodes ?? new List<string>();
        }
    }
}
