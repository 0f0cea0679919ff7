/*
 * Unit tests for the UserManagement helpers: ini file reading and rewriting, password generation,
 * SQL column types, line splitting, WCF endpoint limits, elapsed-time text and the
 * exchange-setting name round trip. Each test builds its own instance through NewUserManagement,
 * so no state passes between tests. The only shared resource is the temporary ini file in the
 * first test, which that test deletes itself.
 */
using UMS.Common;
using UMS.Utilities;
using Xunit;

namespace EnterpriseApplications.Tests
{
    public class UserManagementTests
    {
        // This constructor registers no event source and opens no Event Log; the rules below use neither.
        static UserManagement.UserManagement NewUserManagement() => new UserManagement.UserManagement(false, "");

        [Fact]
        public void PlainIniFileIsRewrittenObfuscatedAndReadBack()
        {
            // The GUID name keeps the file apart from anything else in the temp folder, and the
            // finally block removes it even when an assertion fails.
            string iniFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ini");
            // The password holds both a quote and an equals sign, so reading it back whole proves
            // that only the first "=" splits key from value.
            File.WriteAllLines(iniFile, ["SQLServer = 127.0.0.1,14330", "DatabaseName = UMS", "SQLUser = sa", "SQLPassword = p'w=1"]);
            try
            {
                var um = NewUserManagement();
                um.PathToIniFile = iniFile;
                // The first read finds a plain file, and the asserts below expect it to be
                // rewritten with a "Version = 1" line and the password no longer present as text.
                um.UserManagementINIFile();

                string written = File.ReadAllText(iniFile);
                Assert.Contains("Version = 1", written);
                Assert.DoesNotContain("p'w", written);

                // A fresh instance reads the rewritten file, proving that its stored form gives
                // back the original user and password.
                um = NewUserManagement();
                um.PathToIniFile = iniFile;
                um.UserManagementINIFile();
                Assert.Equal("sa", um.StudentsServerUser);
                Assert.Equal("p'w=1", um.StudentsServerPassword);
                // Values are wrapped in single quotes and an embedded quote is doubled, so p'w=1
                // becomes 'p''w=1'.
                Assert.Contains("UID='sa';PWD='p''w=1'", um.GenerateConnectionString());
            }
            finally
            {
                File.Delete(iniFile);
            }
        }

        [Fact]
        public void GeneratedPasswordsHoldTheRequiredCharacters()
        {
            var um = NewUserManagement();
            // The required counts add up to 2+2+3+1 = 8, which fits within the minimum length of
            // 10. Setting the digit and symbol pools to "7" and "#" lets the asserts count those
            // characters exactly.
            var opts = new PasswordOptions
            {
                MinimumLength = 10,
                MaximumLength = 12,
                RequireUppercaseCount = 2,
                RequireLowercaseCount = 2,
                RequireDigitCount = 3,
                RequireNonAlphanumericCount = 1,
                Digit = "7",
                NonAlphanumeric = "#"
            };
            // Generation is random, so 50 rounds give many different length and placement cases a
            // chance to break a rule.
            for (int i = 0; i < 50; i++)
            {
                string password = um.GeneratePassword(opts);
                Assert.InRange(password.Length, 10, 12);
                Assert.True(password.Count(char.IsUpper) >= 2, password);
                Assert.True(password.Count(char.IsLower) >= 2, password);
                Assert.True(password.Count(x => x == '7') >= 3, password);
                Assert.Contains('#', password);
            }
        }

        [Fact]
        public void PasswordShorterThanItsRequiredCharactersIsRejected()
        {
            // The 3 digits and 2 uppercase letters need 5 characters, which is more than the
            // maximum of 4.
            var opts = new PasswordOptions { MinimumLength = 4, MaximumLength = 4, RequireDigitCount = 3, RequireUppercaseCount = 2 };
            Assert.Throws<ArgumentException>(() => NewUserManagement().GeneratePassword(opts));
        }

        [Fact]
        public void ColumnTypesFollowNullabilityAndLength()
        {
            var um = NewUserManagement();
            // With the second argument true, a non-nullable int gets "Not Null" while int? does
            // not. A string with no length defaults to 100 characters, and -1 gives Max.
            Assert.Equal("Int Not Null", um.ConvertDotNetTypeToSQLType(typeof(int), true));
            Assert.Equal("Int", um.ConvertDotNetTypeToSQLType(typeof(int?), true));
            Assert.Equal("NvarChar(100)", um.ConvertDotNetTypeToSQLType(typeof(string), false));
            Assert.Equal("NvarChar(Max)", um.ConvertDotNetTypeToSQLType(typeof(string), false, -1));
            Assert.Equal("Date", um.ConvertDotNetTypeToSQLType(typeof(DateTime), false, 1));
            Assert.Equal("Bit Default('1')", um.ConvertDotNetTypeToSQLType(typeof(bool), false, 0, "1"));
            // Assert.Throws matches the exact type, so an unsupported type must raise a plain
            // Exception, not a subclass.
            Assert.Throws<Exception>(() => um.ConvertDotNetTypeToSQLType(typeof(Uri)));
        }

        [Fact]
        public void DelimitersInsideQualifiersDoNotSplit()
        {
            // A qualified field keeps its quotes, two adjacent delimiters give an empty field, and
            // an empty line gives null rather than an empty array.
            Assert.Equal(["a", "\"b;c\"", "", "d"], NewUserManagement().SplitLine("a;\"b;c\";;d", ";", "\"", false));
            Assert.Null(NewUserManagement().SplitLine("", ";", "\"", false));
        }

        [Fact]
        public void ACustomBindingOverHttpGetsTheLargeMessageLimits()
        {
            var binding = new System.ServiceModel.Channels.CustomBinding(new System.ServiceModel.Channels.TextMessageEncodingBindingElement(), new System.ServiceModel.Channels.HttpTransportBindingElement());
            NewUserManagement().UpdateEndPointSettings(new System.ServiceModel.Description.ServiceEndpoint(new System.ServiceModel.Description.ContractDescription("Exchange"), binding, null), 5);
            // The HTTP transport inside a custom binding is found and raised to int.MaxValue.
            Assert.Equal(int.MaxValue, binding.Elements.Find<System.ServiceModel.Channels.HttpTransportBindingElement>().MaxReceivedMessageSize);
        }

        [Fact]
        public void ElapsedTimeCountsWholeHoursAndMinutes()
        {
            var start = new DateTime(2026, 1, 1, 8, 0, 0);
            var um = NewUserManagement();
            // 100 minutes gives 01:40:00, and 3580 seconds gives 59 minutes 40 seconds with the
            // hour field staying 00.
            Assert.Equal("01:40:00", um.GetElapsedTime(start, start.AddMinutes(100)));
            Assert.Equal("00:59:40", um.GetElapsedTime(start, start.AddSeconds(3580)));
        }

        [Fact]
        public void ExchangeSettingNamesReadBackAsTheSameSetting()
        {
            var um = NewUserManagement();
            foreach (ExchangeSetting setting in Enum.GetValues<ExchangeSetting>())
            {
                // Every enum value is turned into its name and back, so it checks both overloads
                // against each other.
                Assert.Equal(setting, um.GetExchangeSetting(um.GetExchangeSetting(setting)));
            }
        }
    }
}
