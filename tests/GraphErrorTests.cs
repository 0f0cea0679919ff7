/*
 * Checks Graph.API's ODataError.IsError and Common.CleanMailNickName. AlreadyExists matches only a
 * bad request whose message says the value already exists. Error codes compare without regard to
 * case. Characters that Graph refuses in a mail nickname become underscores.
 */
using Graph.API;
using Microsoft.Graph;
using Microsoft.Graph.Models.ODataErrors;
using Xunit;

namespace EnterpriseApplications.Tests
{
    public class GraphErrorTests
    {
        /// <summary>
        /// This builds an ODataError whose MainError carries only a code and a message.
        /// </summary>
        static ODataError Error(string code, string message) =>
            new ODataError { Error = new MainError { Code = code, Message = message } };

        [Fact]
        public void AlreadyExistsIsABadRequestThatSaysSo()
        {
            Assert.True(Error("Request_BadRequest", "Another object with the same value for property mailNickname already exists.").IsError(ErrorCodes.AlreadyExists));
            Assert.False(Error("Request_BadRequest", "Invalid value").IsError(ErrorCodes.AlreadyExists));
            // An error without a MainError gives false instead of throwing.
            Assert.False(new ODataError().IsError(ErrorCodes.AlreadyExists));
        }

        [Fact]
        public void CodesAreComparedWithoutCase()
        {
            Assert.True(Error("itemnotfound", "gone").IsError(ErrorCodes.itemNotFound));
            Assert.False(Error("itemNotFound", "gone").IsError(ErrorCodes.Conflict));
        }

        [Fact]
        public void MailNickNameLosesCharactersGraphRefuses()
        {
            // The dot, space, at-sign and dot in ".a b@c." each become "_", which keeps the length
            // at 7 and gives "_a_b_c_".
            Assert.Equal("_a_b_c_", Common.CleanMailNickName(".a b@c."));
        }
    }
}
