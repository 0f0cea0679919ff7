/*
 * Handles guardian account lookup, self-registration and PIN reset, using SQL queries stored as
 * project resources. FindUser allows registration only when the input matches a student record and
 * does not yet match a user, and it returns an unsaved User carrying the input as email or mobile
 * phone. CreateUser and ResetPassword each generate a four-digit PIN and store its key and salt
 * through OldPasswordUtil. They send the PIN by mail when the input contains '@' and by SMS
 * otherwise.
 */
using GuardianWebCore.Models;
using GuardianWebCore.Providers;
using GuardianWebCore.Utils;
using Microsoft.Data.SqlClient;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using UMS;

namespace GuardianWebCore
{
    public static class UserManager
    {
        /// <summary>
        /// Rejects blank names up front, then fills a fresh User through GetUserAsync.
        /// </summary>
        public static async Task<User> User(string name)
        {

            if (string.IsNullOrWhiteSpace(name))
                throw new ArgumentNullException("name", "Name can't be null or whitespace");

            var newUser = new User();
            await newUser.GetUserAsync(name);
            return newUser;
        }
        public static async Task<User> FindUser(string input)
        {
            if (string.IsNullOrWhiteSpace(input))
                throw new ArgumentNullException("input", "Input can't be null or whitespace");

            // Both checks pass the raw input as @input; the resource queries decide how it is
            // matched.
            var hasStudent = await CanFindStudentByPhone(input);
            if (hasStudent)
            {
                var hasUser = await CanFindUserByPhone(input);
                if (hasUser)
                {
                    // Reached when the contact is already tied to an account, so a second
                    // registration is refused.
                    throw new UMSException("Email eller telefonnummer er alleret blevet oprettet. Hvis du har glemt dit kodeord, brug glemt password.", UMSExceptionCode.FindUserFound_InvalidParameter);
                } else
                {
                    User newUser = new User();
                    // Any '@' marks the input as an email address and everything else is treated
                    // as a phone number, the same test used when the PIN is sent.
                    if (input.Contains('@'))
                    {
                        newUser.Email = input;
                    }
                    else
                    {
                        newUser.MobilePhone = input;
                    }
                    return newUser;
                }
            }
            else
            {
                // No student matched the input, so no account may be created for it.
                throw new UMSException("Email eller telefonnummer blev ikke fundet i systemet. Prøv igen.", UMSExceptionCode.FindUserNotFound_InvalidParameter);
            }
        }
        private static async Task<bool> CanFindStudentByPhone(string input)
        {
            using (SqlConnection sqlc = await SQLFunctions.Connect())
            {
                string sqlq = Properties.Resources.FindStudentByPhone;

                var sqlco = new SqlCommand(sqlq, sqlc);
                sqlco.Parameters.AddWithValue("@input", input);

                using (var reader = sqlco.ExecuteReader())
                {
                    // True when the query returns at least one row; no column values are read.
                    return reader.HasRows;
                }
            }
        }

        private static async Task<bool> CanFindUserByPhone(string input)
        {
            using (SqlConnection sqlc = await SQLFunctions.Connect())
            {
                string sqlq = Properties.Resources.FindUserByPhone;

                var sqlco = new SqlCommand(sqlq, sqlc);
                sqlco.Parameters.AddWithValue("@input", input);

                using (var reader = sqlco.ExecuteReader())
                {
                    return reader.HasRows;
                }
            }
        }
        public static async Task CreateUser(User model, string input)
        {
            // The PIN is sent before the insert below runs, so delivery does not depend on the
            // insert succeeding.
            var pin = GenerateNewPincode();
            var stringBuilder = new StringBuilder();
            var organizationDisplayName = Settings.WebSettings[0].DisplayName;
            stringBuilder.AppendLine("Velkommen til " + organizationDisplayName);
            stringBuilder.AppendLine("Din pinkode er: " + pin);
            if (input.Contains('@'))
            {
                await MailProvider.SendMail(Settings.WebSettings[0].Mail_ID, "Velkommen til " + organizationDisplayName, stringBuilder.ToString(), input);
            }
            else
            {
                // For sms send number in input
                await SMSProvider.SendSMS("Guardian oprettelse", "domain", input, stringBuilder.ToString(), "UMS Guardian");
            }

            using (SqlConnection sqlc = await SQLFunctions.Connect())
            {
                string sqlq = Properties.Resources.CreateUser;
                var sqlco = new SqlCommand(sqlq, sqlc);

                // The key and salt come from OldPasswordUtil, which uses the library's default
                // derivation settings rather than PasswordUtil's SHA-256 with 10000 iterations, so
                // they verify only through OldPasswordUtil.IsPasswordValid.
                var keyAndSalt = OldPasswordUtil.GenerateKeyAndSalt(pin);

                sqlco.Parameters.AddWithValue("@input", input);
                sqlco.Parameters.AddWithValue("@key", keyAndSalt.key);
                sqlco.Parameters.AddWithValue("@salt", keyAndSalt.salt);
                // Null contact fields are stored as empty strings rather than as DBNull.
                sqlco.Parameters.AddWithValue("@mobilePhone", (model.MobilePhone ?? string.Empty).ToString());
                sqlco.Parameters.AddWithValue("@email", (model.Email ?? string.Empty).ToString());

                sqlco.ExecuteNonQuery();
            }
        }

        public static async Task ResetPassword(string input)
        {
            var pin = GenerateNewPincode();

            string sqlq = Properties.Resources.GenerateNewPassword;

            using (SqlConnection sqlc = await SQLFunctions.Connect())
            {
                var keyAndSalt = OldPasswordUtil.GenerateKeyAndSalt(pin);
                var sqlco = new SqlCommand(sqlq, sqlc);
                sqlco.Parameters.AddWithValue("@key", keyAndSalt.key);
                sqlco.Parameters.AddWithValue("@salt", keyAndSalt.salt);
                sqlco.Parameters.AddWithValue("@input", input);

                // Checker om systemet fandt brugeren og om update kommandoen ændrede noget
                var count = await sqlco.ExecuteNonQueryAsync();
                // Zero affected rows means no user matched @input; throwing here ensures no PIN is
                // sent for an unknown contact.
                if (count == 0)
                {
                    throw new Exception("User not found");
                }

                var stringBuilder = new StringBuilder();
                var organizationDisplayName = Settings.WebSettings[0].DisplayName;
                stringBuilder.AppendLine("Velkommen til " + organizationDisplayName);
                stringBuilder.AppendLine("Din pinkode er: " + pin);
                if (input.Contains('@'))
                {
                    await MailProvider.SendMail(Settings.WebSettings[0].Mail_ID, "Velkommen til " + organizationDisplayName, stringBuilder.ToString(), input);
                }
                else
                {
                    // For sms send number in input
                    await SMSProvider.SendSMS("Guardian oprettelse", "domain", input, stringBuilder.ToString(), "UMS Guardian");
                }
            }
        }

        public static string GenerateNewPincode()
        {
            var pin = "";
            // Each digit is drawn from 1 to 9, so a PIN never contains 0; that gives 9^4 = 6561
            // possible PINs, for example 3917.
            for (var i = 0; i < 4; i++) { pin += RandomNumberGenerator.GetInt32(1, 10); } // min (inclusive), max (exclusive)
            return pin;
        }
    }
}
