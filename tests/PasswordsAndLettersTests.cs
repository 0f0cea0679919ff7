/*
 * Drives the user management library through a UserManagement started against SQL Server. It
 * covers password generation by template rule, encrypted passwords stored and read back, merge
 * letters, SMS texts and Exchange PowerShell script text. The constructor seeds three password
 * rules, three templates pointing at them, three users and six letter bodies, and the static
 * seeded flag keeps that to one time per run. Each test starts its own UserManagement through
 * StartAsync and finds letters by Description through LetterID. Most checks compare whole output
 * strings, so a change in the library's formatting shows up as a failure.
 */
using Microsoft.Data.SqlClient;
using UMS;
using UMS.Data.Models;
using Xunit;
using SortOrder = UMS.Common.SortOrder;

namespace EnterpriseApplications.Tests
{
    /// <summary>
    /// The user management library's passwords, welcome letters, SMS texts and Exchange script texts, started as a
    /// program starts it (new UserManagement() + Init) against the SQL Server stand-in. Users: u18anna (student,
    /// generated passwords), u18bo (employee, password from the CPR column), u18cara (student, new password on
    /// every reset); u18nobody is unknown.
    /// </summary>
    [Collection("SqlServer")]
    public class PasswordsAndLettersTests
    {
        /// <summary>
        /// u18nobody has no row, so it shows how each call treats an unknown user. u18cara is left
        /// out here and used on its own.
        /// </summary>
        private static readonly string[] Users = ["u18anna", "u18bo", "u18nobody"];
        /// <summary>
        /// The flag is static because xUnit builds a new instance for each test. The Collection
        /// attribute makes these tests share the SqlServerFixture and keeps them from running in
        /// parallel with the collection's other classes.
        /// </summary>
        private static bool seeded;
        private readonly SqlServerFixture sql;

        public PasswordsAndLettersTests(SqlServerFixture sql)
        {
            this.sql = sql;
            if (seeded)
            {
                return;
            }
            // Rule 'u18 generated' uses the prefix Wel- and a fixed length of 10, with at least 2
            // uppercase, 2 lowercase, 2 digits drawn only from '7' and 1 '#'. Rule 'u18 every
            // reset' uses 12 characters with no prefix and has NewPasswordEverytime set.
            sql.Execute(@"INSERT INTO PasswordSettings (Description, PasswordPreTextBox, PasswordComboBox, MinimumLength, MaximumLength, NewPasswordEverytime,
RequireUppercaseCount, RequireLowercaseCount, RequireDigitCount, DigitChars, RequireNonAlphanumericCount, NonAlphanumericChars)
VALUES ('u18 generated', 'Wel-', 'Password generator', 10, 10, 0, 2, 2, 2, '7', 1, '#'), ('u18 every reset', '', 'Password generator', 12, 12, 1, 1, 1, 1, NULL, 0, NULL)");
            // The CPR rule builds prefix + CPR column + suffix, so u18bo's CPR 0202021234 gives
            // X0202021234!.
            sql.Execute("INSERT INTO PasswordSettings (Description, PasswordPreTextBox, PasswordComboBox, PasswordPostTextBox) VALUES ('u18 cpr', 'X', 'CPR', '!')");
            // Template numbers 1801 to 1803 tie each rule to the users below through
            // TemplateNumber.
            sql.Execute(@"INSERT INTO ConfigurationTable (Template, Number, PasswordSettings_ID) SELECT 'u18Students', 1801, ID FROM PasswordSettings WHERE Description = 'u18 generated'
INSERT INTO ConfigurationTable (Template, Number, PasswordSettings_ID) SELECT 'u18Employees', 1802, ID FROM PasswordSettings WHERE Description = 'u18 cpr'
INSERT INTO ConfigurationTable (Template, Number, PasswordSettings_ID) SELECT 'u18Reset', 1803, ID FROM PasswordSettings WHERE Description = 'u18 every reset'");
            // u18anna is user type 1 with SecretAddress 1. u18bo is type 0 with a public address
            // and no UniLogin. u18cara has only names and a CPR. These values decide which fields
            // come out as '-' or blank in the letters.
            sql.Execute(@"INSERT INTO Students (SLI_ID, UserTypes_ID, StudieNr, TemplateNumber, PrimaryTemplateNumber, PrimaryTemplate, FullName, Fornavne, Efternavn, CPR,
Adresse, PostNummer, City, SecretAddress, MobilePhone, PrivateMail, WorkMail, UniLogin, Guardian1MobilePhoneNumber, Guardian2Mail) VALUES
(1801, 1, 'u18anna', 1801, 1801, 'u18Students', 'Anna Berg', 'Anna', 'Berg', '0101011234', 'Vej 1', '8000', 'Aarhus', 1, '+45 20304050', 'anna@home.example', NULL, 'anna01', '40506070', 'mor@home.example'),
(1802, 0, 'u18bo', 1802, 1802, 'u18Employees', 'Bo Dahl', 'Bo', 'Dahl', '0202021234', 'Gade 2', '5000', 'Odense', 0, '30405060', NULL, 'bo@school.example', NULL, NULL, NULL),
(1803, 1, 'u18cara', 1803, 1803, 'u18Reset', 'Cara Eng', 'Cara', 'Eng', '0303031234', NULL, NULL, NULL, 0, NULL, NULL, NULL, NULL, NULL, NULL)");
            // Tags in angle brackets are replaced per user, while the Labels and List blocks
            // repeat their inner markup per user. Letters with CanBeUsedOnUserType 0 are made for
            // both seeded users, and 2 gives only u18anna.
            sql.Execute(@"INSERT INTO ActivitiesWebMergeLists (Description, CanBeUsedOnUserType, HTMLCode) VALUES
('u18 welcome', 0, '<h1>Welcome <Name></h1><p><Address>, <Postal code> <City></p><p>User <Username> password <Password></p><p>SSN <SSN> UniLogin <UniLogin> template <PrimaryTemplate></p>'),
('u18 labels', 0, '<Labels Rows=1 Columns=2><b><Firstname></b> <Username></Labels><p>Printed <RowCount></p>'),
('u18 list', 0, '<p>Class</p><List Rows=1><li><RowCounter> <Name></li></List><p>End</p>'),
('u18 students', 2, '<p><Name></p>'),
('u18 activity', 0, '<p><Name>: <Activity></p>'),
('u18 labels without spaces', 0, '<Labels Rows=1 Columns=2><b><Firstname></b><br><Username></Labels>')");
            seeded = true;
        }

        /// <summary>
        /// Each test gets a fresh UserManagement configured from PasswordsAndLetters.ini.
        /// </summary>
        private Task<UserManagement.UserManagement> StartAsync() => sql.StartUserManagementAsync("PasswordsAndLetters.ini");

        private object Scalar(string query, params object[] values) => sql.Scalar(query, values);

        /// <summary>
        /// Letters are found by Description because their IDs are identity values in a shared
        /// table.
        /// </summary>
        private int LetterID(string description) => (int)Scalar("SELECT ID FROM ActivitiesWebMergeLists WHERE Description = @p0", description);

        [Fact]
        public async Task PasswordsFollowTheTemplatesRulesAndAreStored()
        {
            var um = await StartAsync();

            // The unknown user is simply left out of the result. A call naming only u18nobody
            // throws instead, as checked below.
            var passwords = (await um.GeneratePassword(Users.ToList())).ToDictionary(x => x.Key, x => x.Value);

            Assert.Equal(["u18anna", "u18bo"], passwords.Keys.Order());
            string anna = passwords["u18anna"];
            // There are 10 generated characters after the Wel- prefix, 14 in all.
            Assert.Matches("^Wel-[A-Za-z0-9#]{10}$", anna);
            // The bounds are one uppercase and two lowercase above the rule's counts, because the
            // prefix adds W, e and l: 2+1=3 uppercase and 2+2=4 lowercase.
            Assert.True(anna.Count(char.IsUpper) >= 3 && anna.Count(char.IsLower) >= 4 && anna.Count(x => x == '7') >= 2 && anna.Contains('#'), anna);
            // The generated password is written to UserInitialPasswords and also to the student's
            // InitialPassword column.
            Assert.Equal(anna, Scalar("SELECT Password FROM UserInitialPasswords WHERE UserName = 'u18anna'"));
            Assert.Equal(anna, Scalar("SELECT InitialPassword FROM Students WHERE StudieNr = 'u18anna'"));
            Assert.Equal("X0202021234!", passwords["u18bo"]);
            // Asking again returns the stored password, because this rule has NewPasswordEverytime
            // 0.
            Assert.Equal(anna, (await um.GeneratePassword(["u18anna"])).Single().Value);
            await Assert.ThrowsAsync<UMSException>(() => um.GeneratePassword(["u18nobody"]));

            // A changed password is stored in its database form and read back.
            string changed = "Sommer2026!";
            // CryptVBS encrypts with the library's key, and EnCryptPasswordToDBString turns the
            // result into the string kept in Passwords.
            string stored = um.EnCryptPasswordToDBString(um.CryptVBS(changed, um.EnCryptedKey));
            Assert.DoesNotContain(changed, stored);
            Assert.True(await um.InsertPasswordIntoDB("u18anna", stored, DateTime.Now, um.SQLDBConnection, true, PasswordSystemsName.None));
            // A second insert still leaves one row, so the call replaces the user's password
            // instead of adding another.
            Assert.True(await um.InsertPasswordIntoDB("u18anna", stored, DateTime.Now, um.SQLDBConnection, true, PasswordSystemsName.None));
            Assert.Equal(1, Convert.ToInt32(Scalar("SELECT COUNT(*) FROM Passwords WHERE UserName = 'u18anna'")));
            Assert.Equal(changed, await um.GetDeCryptedPassword("u18anna", true));
            // The bool selects how an unknown user fails: false returns an empty string, and true
            // throws with Code01.
            Assert.Equal("", await um.GetDeCryptedPassword("u18nobody", false));
            var notFound = await Assert.ThrowsAsync<UMSException>(() => um.GetDeCryptedPassword("u18nobody", true));
            Assert.Equal(UMSExceptionCode.Code01, notFound.ExceptionCode);
        }

        [Fact]
        public async Task ColumnRuleReadsTheUsersColumnForOneUser()
        {
            var um = await StartAsync();

            // This overload names the template directly. An unknown template throws a plain
            // Exception, and ThrowsAsync demands that exact type, not a subclass.
            Assert.Equal("X0202021234!", await um.GeneratePassword("u18bo", null, "u18Employees", false));
            await Assert.ThrowsAsync<Exception>(() => um.GeneratePassword("u18bo", null, "u18NoSuchTemplate", false));
        }

        [Fact]
        public async Task ResetMakesANewPasswordOnlyWhereTheRuleSaysEveryTime()
        {
            var um = await StartAsync();
            // Both users get a stored password first, so the reset calls below have something to
            // compare with.
            string anna = (await um.GeneratePassword(["u18anna"])).Single().Value;
            string cara = (await um.GeneratePassword(["u18cara"])).Single().Value;

            // With reset true, the rule without NewPasswordEverytime still hands back u18anna's
            // existing password.
            Assert.Equal(anna, (await um.GeneratePassword(["u18anna"], true)).Single().Value);
            string newCara = (await um.GeneratePassword(["u18cara"], true)).Single().Value;
            Assert.NotEqual(cara, newCara);
            // 12 is the every-reset rule's fixed length, and the empty prefix adds nothing.
            Assert.Equal(12, newCara.Length);
            Assert.Equal(newCara, Scalar("SELECT Password FROM UserInitialPasswords WHERE UserName = 'u18cara'"));
        }

        [Fact]
        public async Task WelcomeLettersAreMadeForKnownUsers()
        {
            var um = await StartAsync();
            string anna = (await um.GeneratePassword(["u18anna"])).Single().Value;

            // NameSorted orders the letters by name, not by array order, and u18nobody yields no
            // letter. IncludePageBreaks adds the style block once and PageBreakStr before each
            // letter.
            string letters = await um.GenerateWelcomeLetterV2(Users, LetterID("u18 welcome"), "", false, false, false, false, false, 1, "https://ums.example/", "",
                SortOrder.NameSorted, new UMS.Common.MergeLetterOptions { IncludePageBreaks = true });

            string pageBreak = um.PageBreakStr;
            // u18anna's secret address turns address, postal code and city into '-', and SSN is
            // '-' for both users. u18bo's password field is empty, and his NULL UniLogin leaves a
            // blank.
            Assert.Equal(
                "<p></p><style type=\"text/css\">.pagebreak {   page-break-after: always;} </style>" +
                pageBreak + $"<h1>Welcome Anna Berg</h1><p>-, - -</p><p>User u18anna password {anna}</p><p>SSN - UniLogin anna01 template u18Students</p>" +
                pageBreak + "<h1>Welcome Bo Dahl</h1><p>Gade 2, 5000 Odense</p><p>User u18bo password </p><p>SSN - UniLogin  template u18Employees</p>",
                letters);
            // A list holding only an unknown user gives an empty string.
            Assert.Equal("", await um.GenerateWelcomeLetterV2(["u18nobody"], LetterID("u18 welcome"), "", false, false, false, false, false, 1, "", "",
                SortOrder.NameSorted, new UMS.Common.MergeLetterOptions()));
            // A letter for students only: the employee Bo, last in name order, gets none.
            Assert.Equal("<p>Anna Berg</p>", await um.GenerateWelcomeLetterV2(Users, LetterID("u18 students"), "", false, false, false, false, false, 1, "", "",
                SortOrder.NameSorted, new UMS.Common.MergeLetterOptions()));
            // Each user's letter names the user's own activity.
            sql.Execute("UPDATE Students SET Aktivitet = CASE StudieNr WHEN 'u18anna' THEN 'Dansk 1' ELSE 'Personale' END WHERE StudieNr IN ('u18anna', 'u18bo')");
            // The activity is set on the shared seeded rows and stays there for later tests in the
            // collection.
            Assert.Equal("<p>Anna Berg: Dansk 1</p><p>Bo Dahl: Personale</p>", await um.GenerateWelcomeLetterV2(Users, LetterID("u18 activity"), "", false, false, false, false, false, 1, "", "",
                SortOrder.NameSorted, new UMS.Common.MergeLetterOptions()));
        }

        [Fact]
        public async Task LabelsTableAtTheStartKeepsTheTextAfterIt()
        {
            var um = await StartAsync();

            string letters = await um.GenerateWelcomeLetterV2(Users, LetterID("u18 labels"), "", false, false, false, false, false, 1, "", "",
                SortOrder.NameSorted, new UMS.Common.MergeLetterOptions());

            // With two columns and one row, both users share one table row with cells 50% wide.
            // <RowCount> after the block becomes the number of users printed, 2.
            Assert.Equal("<table style=\"width:100%;\" > <tr><td style=\"width:50%;\"><b>Anna</b> u18anna</td><td style=\"width:50%;\"><b>Bo</b> u18bo</td></tr></table><p>Printed 2</p>", letters);
            // With no space between the tags in the cell, the <br> stays right between first name
            // and username.
            Assert.Equal("<table style=\"width:100%;\" > <tr><td style=\"width:50%;\"><b>Anna</b><br>u18anna</td><td style=\"width:50%;\"><b>Bo</b><br>u18bo</td></tr></table>",
                await um.GenerateWelcomeLetterV2(Users, LetterID("u18 labels without spaces"), "", false, false, false, false, false, 1, "", "", SortOrder.NameSorted, new UMS.Common.MergeLetterOptions()));
        }

        [Fact]
        public async Task ListRowsAreSplitIntoPages()
        {
            var um = await StartAsync();

            string letters = await um.GenerateWelcomeLetterV2(Users, LetterID("u18 list"), "", false, false, false, false, false, 1, "", "",
                SortOrder.NameSorted, new UMS.Common.MergeLetterOptions());

            // Rows=1 puts one user on each page, and the text around the List block repeats on
            // every page. <RowCounter> keeps counting across pages, 1 then 2, with PageBreakStr
            // between them.
            Assert.Equal("<p>Class</p><li>1 Anna Berg</li><p>End</p>" + um.PageBreakStr + "<p>Class</p><li>2 Bo Dahl</li><p>End</p>", letters);
        }

        [Fact]
        public async Task SmsTextsAreMadeForUsersAndGuardians()
        {
            var um = await StartAsync();
            // u18bo's password comes from the CPR rule, so it matches what <Password> prints in
            // his text.
            string bo = await um.GeneratePassword("u18bo", null, "u18Employees", false);

            // The first argument is the sender and fills <Sender Name>. MaxLength 50 cuts
            // u18anna's text: 24 characters up to the password, plus 14 for the password, plus 17
            // for " anna01 - Bo Dahl" makes 55, so it is cut to 50.
            var sms = await um.GenerateSMS("u18bo", "Hi <First name> <Last name>: <Username> / <Password> <UniLogin> - <Sender Name>", Users, "",
                new Utilities.GenerateSMSOptions { MaxLength = 50 });

            // u18nobody gets no text, which leaves two entries.
            Assert.Equal(2, sms.Count);
            Assert.Equal(("u18anna", "+45 20304050", "anna@home.example"), (sms[0].Username, sms[0].PhoneNumber, sms[0].EMail));
            Assert.StartsWith("Hi Anna Berg: u18anna / Wel-", sms[0].Message);
            Assert.Equal(50, sms[0].Message.Length);
            Assert.Equal(("u18bo", "30405060", "bo@school.example"), (sms[1].Username, sms[1].PhoneNumber, sms[1].EMail));
            // u18bo's NULL UniLogin leaves two spaces, and his 43-character text stays under the
            // limit.
            Assert.Equal($"Hi Bo Dahl: u18bo / {bo}  - Bo Dahl", sms[1].Message);

            // SendToGuardian makes one entry per guardian contact of u18anna: a phone without mail
            // and a mail without phone. u18bo has no guardian data and gets none.
            var guardians = await um.GenerateSMS("", "Besked om <First name>", Users, "", new Utilities.GenerateSMSOptions { SendToGuardian = true });
            Assert.Equal([("40506070", ""), ("", "mor@home.example")], guardians.Select(x => (x.PhoneNumber, x.EMail)));
            Assert.All(guardians, x => Assert.Equal(("u18anna", "Besked om Anna"), (x.Username, x.Message)));

            // Two users of one name, each on two activities, get one text each.
            sql.Execute(@"INSERT INTO Students (UserTypes_ID, StudieNr, TemplateNumber, PrimaryTemplateNumber, FullName, Aktivitet, MobilePhone) VALUES
(1, 'u18mads1', 1801, 1801, 'Mads Jensen', 'A', '11111111'), (1, 'u18mads2', 1801, 1801, 'Mads Jensen', 'A', '22222222'),
(1, 'u18mads1', 1801, 1801, 'Mads Jensen', 'B', '11111111'), (1, 'u18mads2', 1801, 1801, 'Mads Jensen', 'B', '22222222')");
            // Four rows for two usernames, one per activity, still give one text per username.
            Assert.Equal(["u18mads1", "u18mads2"], (await um.GenerateSMS("", "Hej <Username>", ["u18mads1", "u18mads2"], "", new Utilities.GenerateSMSOptions())).Select(x => x.Username));
        }

        [Fact]
        public async Task ExchangeScriptsAreBuiltForEachUser()
        {
            var um = await StartAsync();

            // The script is the connection string with credentials, then for the first two users a
            // guarded Enable-Mailbox and a retried Set-Mailbox. Each command is tagged with an
            // object name such as u18anna.mail.
            string script = um.BuildExchangeConnectionString("svc-exchange", "Secret1", "u18.example", "exchange.u18.example")
                + string.Concat(Users.Take(2).Select(x => um.MakeEchangeCommandString($"Enable-Mailbox -Identity \"{x}\"", $"{x}.mail", true)
                    + um.MakeExchangeRetryString($"Set-Mailbox -Identity \"{x}\" -HiddenFromAddressListsEnabled $false", $"{x}.mail", true, 3)));

            Assert.Contains("New-Object -typename System.Management.Automation.PSCredential -argumentlist \"u18.example\\svc-exchange\", $Password", script);
            Assert.Contains("-ConnectionUri http://exchange.u18.example/powershell -AllowRedirection -Credential $ConnectionCred", script);
            foreach (string user in Users.Take(2))
            {
                // The dot in the object name becomes an underscore in the success variable, so
                // u18anna.mail gives $Success_u18anna_mail. The CRLF line endings and the tab are
                // checked literally.
                Assert.Contains($"$Success_{user}_mail = 'True'\r\nTry\r\n{{\r\n\t$ErrorCount = $error.count\r\n    Enable-Mailbox -Identity \"{user}\"", script);
                Assert.Contains($"Write-Error -Message \"Objectname = {user}.mail - $_\" -ErrorAction Continue\r\n    $Success_{user}_mail = 'False'", script);
                Assert.Contains($"If ($Success_{user}_mail -eq 'True') {{", script);
            }
            // The retry count 3 passed to MakeExchangeRetryString appears as the loop's limit.
            Assert.Contains("If ($Retrycount -eq 3)", script);
            // With no user name, the connection is built without a -Credential argument.
            Assert.DoesNotContain("-Credential", um.BuildExchangeConnectionString("", "", "", "exchange.u18.example"));
            // Inside PowerShell single quotes a quote is doubled, so wo'rd becomes wo''rd, while $
            // and the double quote stay as written.
            Assert.Contains("ConvertTo-SecureString -String 'Pa$$\"wo''rd' -AsPlainText", um.BuildExchangeConnectionString("svc-exchange", "Pa$$\"wo'rd", "u18.example", "exchange.u18.example"));
        }
    }
}
