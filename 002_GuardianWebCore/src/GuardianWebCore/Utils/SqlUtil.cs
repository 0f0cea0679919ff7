/*
 * Gathers helpers that controllers use for user state and data access. The current User is cached
 * in a cookie holding data-protected, URL-encoded JSON that lasts one hour, and GetUser prefers
 * that cookie over a fresh database load. The SQL helpers open a connection through
 * SQLFunctions.Connect, turn the public properties of a parameter object into named parameters and
 * run the command synchronously on that connection. CommandAsSql renders a command as a standalone
 * T-SQL script: declare statements for the parameters followed by the command text.
 */
using GuardianWebCore.Models;
using GuardianWebCore.Providers;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Data.SqlClient;
using Newtonsoft.Json;
using System;
using System.Data;
using System.Data.Common;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using UMS.Data.Controllers.Absence.Generators.ReportsGenerator;
using UMS.Common.Absence;

namespace GuardianWebCore.Utils
{
    public static class SqlUtil
    {
        public static async Task<User> GetUser(this Controller controller)
        {
            // The cookie is used only for an authenticated identity; a missing cookie, or one that
            // fails to unprotect, falls back to loading the user by Identity.Name.
            if (controller.User.Identity.IsAuthenticated && controller.Request.Cookies["userCookie"] != null)
            {
                var cookieUser = DeserializeUser(controller);
                if (cookieUser != null)
                {
                    return cookieUser;
                }
            }

            User user = await UserManager.User(controller.User.Identity.Name);
            return user;
        }

        public static async Task<User> GetUser(this Controller controller, string username)
        {

            User user = await UserManager.User(username);
            return user;
        }

        public static async Task SerializeUserCookie(this Controller controller, string username)
        {
            User user = await UserManager.User(username);
            SerializeUserCookie(controller, user);
        }

        public static async Task SerializeUserCookie(this Controller controller)
        {
            User user = await GetUser(controller);
            SerializeUserCookie(controller, user);
        }

        public static void SerializeUserCookie(this Controller controller, User user)
        {
            // Clears Password on the passed object itself, so the caller's User loses it too and
            // the cookie never carries it.
            user.Password = null;

            var x = JsonConvert.SerializeObject(user);
            // Protect and Unprotect both use the purpose string from GetUserCookieProtector; they
            // must stay the same, or every cookie fails to decrypt.
            x = GetUserCookieProtector(controller).Protect(x);
            x = HttpUtility.UrlEncode(x);

            // Expiry uses local time; a cookie written at 14:00 expires at 15:00.
            controller.HttpContext.Response.Cookies.Append("userCookie",
                                                            x,
                                                            new Microsoft.AspNetCore.Http.CookieOptions
                                                            {
                                                                Expires = DateTime.Now.AddHours(1)
                                                            });
        }

        private static User DeserializeUser(Controller controller)
        {
            var user = controller.Request.Cookies["userCookie"];
            user = HttpUtility.UrlDecode(user);

            try
            {
                user = GetUserCookieProtector(controller).Unprotect(user);
            }
            catch (CryptographicException)
            {
                return null;
            }

            return JsonConvert.DeserializeObject<User>(user);
        }

        private static IDataProtector GetUserCookieProtector(Controller controller)
        {
            return controller.HttpContext.RequestServices.GetDataProtector("GuardianWebCore.UserCookie");
        }
        public static string GetAbsenceCodesLabel(AbsenceCodes code)
        {
            // Every branch, including the default, asks LanguageHelper for the Danish name of the
            // given code, so each case returns what the default would.
            switch (code)
            {
                case AbsenceCodes.Absence:
                    return LanguageHelper.GetAbsenceStatusName(AbsenceCodes.Absence, UMS.Common.LanguageTypes.DA);
                case AbsenceCodes.Company:
                    return LanguageHelper.GetAbsenceStatusName(AbsenceCodes.Company, UMS.Common.LanguageTypes.DA);
                case AbsenceCodes.Sick:
                    return LanguageHelper.GetAbsenceStatusName(AbsenceCodes.Sick, UMS.Common.LanguageTypes.DA);
                case AbsenceCodes.SickWithMedicalCertificate:
                    return LanguageHelper.GetAbsenceStatusName(AbsenceCodes.SickWithMedicalCertificate, UMS.Common.LanguageTypes.DA);
                default:
                    return LanguageHelper.GetAbsenceStatusName(code, UMS.Common.LanguageTypes.DA);
            }
        }

        public static async Task<int> ExecuteSqlAsync(string sql)
        {
            using (SqlConnection sqlc = await SQLFunctions.Connect())
            {
                var sqlco = new SqlCommand(sql, sqlc);
                var k = GetExecutableSql(sqlco);

                // Returns the affected row count from the synchronous ExecuteNonQuery.
                return sqlco.ExecuteNonQuery();
            }
        }

        public static async Task<int> ExecuteSqlAsync(string sql, object parameters)
        {
            using (SqlConnection sqlc = await SQLFunctions.Connect())
            {
                var sqlco = new SqlCommand(sql, sqlc);
                AddParametersToCommand(sqlco, parameters);

                var k = GetExecutableSql(sqlco);

                return sqlco.ExecuteNonQuery();
            }
        }

        public static async Task ReadSql(string sql, object parameters, Action<SqlDataReader> handler)
        {
            using (SqlConnection sqlc = await SQLFunctions.Connect())
            {
                var sqlco = new SqlCommand(sql, sqlc);
                AddParametersToCommand(sqlco, parameters);

                var k = GetExecutableSql(sqlco);

                using (var reader = sqlco.ExecuteReader())
                {
                    // The handler must finish with the reader before it returns, because the
                    // reader and the connection are disposed right after.
                    handler(reader);
                }
            }
        }

        public static async Task<T> ReadSql<T>(string sql, object parameters, Func<SqlDataReader, T> handler)
        {
            using (SqlConnection sqlc = await SQLFunctions.Connect())
            {
                var sqlco = new SqlCommand(sql, sqlc);
                AddParametersToCommand(sqlco, parameters);

                var k = GetExecutableSql(sqlco);

                using (var reader = sqlco.ExecuteReader())
                {
                    return handler(reader);
                }
            }
        }

        private static void AddParametersToCommand(SqlCommand sqlco, object parameters)
        {
            // Each public instance property becomes a parameter named after it: new { id = 5, name
            // = "abc" } yields @id and @name. Passing null throws on GetType.
            var properties = parameters.GetType().GetProperties();
            foreach (var property in properties)
            {
                sqlco.Parameters.Add(new SqlParameter("@" + property.Name, property.GetValue(parameters)));
            }
        }

        public static string CommandAsSql(SqlCommand sc)
        {
            StringBuilder sql = new StringBuilder();
            foreach (SqlParameter p in sc.Parameters)
            {
                // For that example the script starts "declare @id Int = 5" and "declare @name
                // NVarChar (3) = 'abc'", because SqlParameter infers Int and NVarChar from the
                // values.
                sql.AppendLine("declare " + p.ParameterName + " " + ParameterTypeToString(p) + " = " + ParameterValueForSQL(p));
            }
            sql.AppendLine();

            return sql.ToString() + sc.CommandText;
        }

        public static object GetExecutableSql(SqlCommand command)
        {
            return CommandAsSql(command);
        }

        public static string ParameterValueForSQL(SqlParameter sp)
        {
            string retval;
            switch (sp.SqlDbType)
            {
                case SqlDbType.Char:
                case SqlDbType.NChar:
                case SqlDbType.NText:
                case SqlDbType.NVarChar:
                case SqlDbType.Text:
                case SqlDbType.VarChar:
                case SqlDbType.Xml:
                case SqlDbType.Time:
                case SqlDbType.DateTimeOffset:
                    // Text-like, time and offset values are quoted with embedded quotes doubled,
                    // so O'B becomes 'O''B'.
                    retval = "'" + Convert.ToString(sp.Value).Replace("'", "''") + "'";
                    break;
                case SqlDbType.Bit:
                    retval = Convert.ToBoolean(sp.Value) ? "1" : "0";
                    break;
                case SqlDbType.Date:
                    // Dates are written as dd-MM-yyyy and converted with style 105, which reads
                    // that day-month-year order explicitly.
                    retval = "Convert(Date, '" + ((DateTime)sp.Value).ToString("dd-MM-yyyy") + "', 105)";
                    break;
                case SqlDbType.DateTime2:
                    retval = "Convert(DateTime2, '" + ((DateTime)sp.Value).ToString("dd-MM-yyyy HH:mm:ss.fff") + "', 105)";
                    break;
                case SqlDbType.DateTime:
                    retval = "Convert(DateTime, '" + ((DateTime)sp.Value).ToString("dd-MM-yyyy HH:mm:ss.fff") + "', 105)";
                    break;
                default:
                    // Other types, such as numbers, are written unquoted through ToString; an Int
                    // of 5 renders as 5.
                    retval = sp.Value.ToString().Replace("'", "''");
                    break;
            }
            return retval;
        }

        private static String ParameterTypeToString(SqlParameter sp)
        {
            string retval;
            switch (sp.SqlDbType)
            {
                case SqlDbType.NVarChar:
                    // NVarChar gets a length equal to the current value's string length, so "abcd"
                    // declares NVarChar (4).
                    retval = sp.SqlDbType.ToString() + " (" + Convert.ToString(sp.Value).Length.ToString() + ")";
                    break;
                default:
                    retval = sp.SqlDbType.ToString();
                    break;
            }

            return retval;
        }

        /// <summary>
        /// Adapts SQLFunctions.Connect to IConnnectionCreator; the explicit interface member blocks
        /// on the async method to return a connection synchronously.
        /// </summary>
        public class ConnectionCreator : IConnnectionCreator
        {
            public async Task<DbConnection> GetConnection()
            {
                return await SQLFunctions.Connect();
            }

            DbConnection IConnnectionCreator.GetConnection()
            {
                return GetConnection().GetAwaiter().GetResult();
            }
        }

        public static async Task<System.Data.DataSet> ReadSqlDataset(string sql, object parameters)
        {
            System.Data.DataSet dataset = new System.Data.DataSet();
            using (SqlConnection sqlc = await SQLFunctions.Connect())
            {
                var sqlco = new SqlCommand(sql, sqlc);
                AddParametersToCommand(sqlco, parameters);

                var k = GetExecutableSql(sqlco);
#pragma warning disable CA1416 // Validate platform compatibility
                SqlDataAdapter da = new SqlDataAdapter(sqlco);
                // Fill adds one DataTable to the dataset for each result set the command returns.
                da.Fill(dataset);
#pragma warning restore CA1416 // Validate platform compatibility

                return dataset;
            }
        }
    }
}
