/*
 * Sends a single mail through Settings.UserManagement, using the mail account looked up by the
 * given id.
 */
using UMS.Common;

namespace GuardianWebCore.Providers
{
    public static class MailProvider
    {
        /// <summary>
        /// Sends a mail
        /// </summary>
        /// <param name="Mail_ID">Id of the mailaccount in user management settings</param>
        public static async Task SendMail(int Mail_ID, string mailSubject, string mailBody, string mailTo)
        {
            // This guard checks the Mail_ID of the first web settings entry, not the Mail_ID
            // argument. The three checks run in order and throw before any account lookup, and an
            // empty body is allowed.
            if (Settings.WebSettings[0].Mail_ID == 0) { throw new Exception("No mail settings has been configured."); }
            if (string.IsNullOrWhiteSpace(mailTo)) { throw new ArgumentNullException(nameof(mailTo), "MailTo can't be null or whitespace"); }
            if (string.IsNullOrWhiteSpace(mailSubject)) { throw new ArgumentNullException(nameof(mailSubject), "Subject can't be null or whitespace"); }

            MailAccount acc = Settings.UserManagement.GetMailAccount(Mail_ID);

            await Settings.UserManagement.SendMailAsync(acc.ID, acc.MailAccountFrom, mailTo, mailSubject, mailBody, true);
            return;
        }

    }
}
