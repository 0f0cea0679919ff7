/*
 * Tests of SMSFunctionsNew's phone-number and text-encoding rules. They call them on an instance
 * made without a constructor and with Danish settings: country code 45 and eight-digit local
 * numbers.
 */
using System.Runtime.CompilerServices;
using SMSFunctions;
using UMS.Common.SMS;
using Xunit;

namespace EnterpriseApplications.Tests
{
    public class SmsTests
    {
        // Made without running its constructors: they open a Windows Event Log, which these rules don't use.
        static readonly SMSFunctionsNew Sms = (SMSFunctionsNew)RuntimeHelpers.GetUninitializedObject(typeof(SMSFunctionsNew));
        static readonly SMSSettings Denmark = new() { CountryCode = "45", LocalNumberLength = 8 };

        [Fact]
        public void LocalNumbersGetTheCountryCodeInFrontOnce()
        {
            // Spaces and the plus sign are dropped, and a local number gets 0045 in front. With
            // the last argument false, the 0045 is taken off again, leaving the eight local
            // digits.
            Assert.Equal("004512345678", Sms.SMSStripLocalCountryCode(Denmark, "+45 12 34 56 78", true));
            Assert.Equal("004512345678", Sms.SMSStripLocalCountryCode(Denmark, "12345678", true));
            Assert.Equal("12345678", Sms.SMSStripLocalCountryCode(Denmark, "004512345678", false));
        }

        [Fact]
        public void OnlyForeignNumbersAreInternational()
        {
            Assert.True(Sms.IsInternational(Denmark, "+46 70 123 45 67"));
            Assert.False(Sms.IsInternational(Denmark, "+4512345678"));
            Assert.False(Sms.IsInternational(Denmark, "12345678"));
            Assert.True(Sms.IsInternational(Denmark, "0046701234567"));
        }

        [Fact]
        public void CharactersOutsideGsm7NeedUcs2OrAreStripped()
        {
            // æ, ø, å and € all have GSM 7-bit codes (€ through the extension table), so no UCS-2
            // is needed. ☺ has no such code, and stripping it leaves only "Hej ".
            Assert.False(SMSFunctionsNew.UCS2Encoding("Hej æøå, 10€"));
            Assert.True(SMSFunctionsNew.UCS2Encoding("Hej ☺"));
            Assert.Equal("Hej ", SMSFunctionsNew.StripUCS2Characters("Hej ☺"));
        }
    }
}
