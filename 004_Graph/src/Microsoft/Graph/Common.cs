/*
 * Holds helpers shared by the Graph code. Extension methods classify an ODataError by its code,
 * message or detail codes against the ErrorCodes and ErrorCodesDetails enums. A static Common
 * class cleans mail nicknames, merges query option lists, acquires app-only Graph tokens and
 * derives the client's base URL. Tokens can come from two paths: Azure.Identity's
 * ClientSecretCredential, which returns an AccessToken, or MSAL's confidential client, which
 * returns an AuthenticationResult. Each path has a Validate method that fetches a new token when
 * the held one is missing or expired.
 */
using Azure.Core;
using Azure.Identity;
using Microsoft.Graph.Models.ODataErrors;
using Microsoft.Identity.Client;
using System.Text.RegularExpressions;
using UMS;

namespace Microsoft.Graph
{
    public static class GrapErrorExtensions
    {
        /// <summary>
        /// Compares the error code with an enum member's name, ignoring case, and returns false
        /// when the error body is absent. Most cases match their own name; the exceptions are noted
        /// below.
        /// </summary>
        public static bool IsError(this ODataError value, ErrorCodes ErrorCode)
        {
            if (value.Error == null)
            {
                return false;
            }
            switch (ErrorCode)
            {
                case ErrorCodes.NotUpdated:
                    if (value.Error.Code.Equals(ErrorCodes.NotUpdated.ToString(), StringComparison.OrdinalIgnoreCase)) return true;
                    break;
                case ErrorCodes.Conflict:
                    if (value.Error.Code.Equals(ErrorCodes.Conflict.ToString(), StringComparison.OrdinalIgnoreCase)) return true;
                    break;
                case ErrorCodes.AlreadyExists:
                    // AlreadyExists is not matched by its own name: it is recognised as a
                    // Request_BadRequest code whose message contains "already exist".
                    if (value.Error.Code.Equals(ErrorCodes.Request_BadRequest.ToString(), StringComparison.OrdinalIgnoreCase) && value.Error.Message.Contains("already exist", StringComparison.OrdinalIgnoreCase)) return true;
                    break;
                case ErrorCodes.NotFound:
                    if (value.Error.Code.Equals(ErrorCodes.NotFound.ToString(), StringComparison.OrdinalIgnoreCase)) return true;
                    // NotFound also returns true for a BadRequest code, so a check for NotFound
                    // treats bad requests as missing objects.
                    if (value.Error.Code.Equals(ErrorCodes.BadRequest.ToString(), StringComparison.OrdinalIgnoreCase)) return true;
                    break;
                case ErrorCodes.BadRequest:
                    if (value.Error.Code.Equals(ErrorCodes.BadRequest.ToString(), StringComparison.OrdinalIgnoreCase)) return true;
                    break;
                case ErrorCodes.BadGateway:
                    if (value.Error.Code.Equals(ErrorCodes.BadGateway.ToString(), StringComparison.OrdinalIgnoreCase)) return true;
                    break;
                case ErrorCodes.Forbidden:
                    if (value.Error.Code.Equals(ErrorCodes.Forbidden.ToString(), StringComparison.OrdinalIgnoreCase)) return true;
                    break;
                default:
                    // Any enum member without its own case matches when its name equals the code.
                    if (value.Error.Code.Equals(ErrorCode.ToString(), StringComparison.OrdinalIgnoreCase)) return true;
                    break;
            }
            return false;
        }

        /// <summary>
        /// Returns false on a null error, body or details list. Otherwise it returns true when any
        /// detail's code equals the requested name. Only ObjectConflict is handled; every other
        /// value returns false.
        /// </summary>
        public static bool IsErrorDetails(this ODataError value, ErrorCodesDetails ErrorCode)
        {
            if (value?.Error?.Details == null)
            {
                return false;
            }
            switch (ErrorCode)
            {
                case ErrorCodesDetails.ObjectConflict:
                    if (value.Error.Details.FirstOrDefault(x => x.Code.Equals(ErrorCodesDetails.ObjectConflict.ToString(), StringComparison.OrdinalIgnoreCase)) != null) return true;
                    break;
            }
            return false;
        }
    }
}

namespace Graph.API
{
    public static class Common
    {
        /// <summary>
        /// The first pattern matches a single period at the start or end of the string; the second
        /// matches one character from the disallowed set.
        /// </summary>
        public static readonly string FindLeadingAndTrailingPeriods = @"^\.|\.$";
        public static readonly string NotAllowedMailNickNameChars = @"[\!#$%&*+/='^`{}|~<>()‘;:,""@ ]";

        /// <summary>
        /// Replaces disallowed characters first, then a leading or trailing period, then commas,
        /// each with one underscore, so length is kept. Example: ".team name" becomes ".team_name",
        /// then "_team_name".
        /// </summary>
        public static string CleanMailNickName(string MailNickName)
        {
            MailNickName = Regex.Replace(MailNickName, NotAllowedMailNickNameChars, "_");
            MailNickName = Regex.Replace(MailNickName, FindLeadingAndTrailingPeriods, "_"); //replace leading and trailing periods with _
            MailNickName = MailNickName.Replace(",", "_");
            return MailNickName;
        }

        /// <summary>
        /// Merges queryOptions into LocalQueryOptions, mutating and returning that list. If one
        /// list is null the other is returned as is, and the result is null when both are null.
        /// </summary>
        public static List<KeyValuePair<string, string>> AddQueryOptions(List<KeyValuePair<string, string>> LocalQueryOptions = null, List<KeyValuePair<string, string>> queryOptions = null)
        {
            if (queryOptions == null && LocalQueryOptions == null)
            {
                return null;
            }
            if (queryOptions == null)
            {
                return LocalQueryOptions;
            }
            else if (LocalQueryOptions == null)
            {
                return queryOptions;
            }
            foreach (KeyValuePair<string, string> QueryOption in queryOptions)
            {
                // An existing entry matches when its key contains the incoming key, ignoring case,
                // so an incoming ("filter", b) replaces ("$filter", a). Only the first match is
                // removed, and the new pair is appended at the end. A default pair with a null Key
                // means nothing matched.
                KeyValuePair<string, string> oldQueryOption = LocalQueryOptions.FirstOrDefault(x => x.Key.IndexOf(QueryOption.Key, StringComparison.OrdinalIgnoreCase) >= 0);
                if (oldQueryOption.Key == null)
                {
                    LocalQueryOptions.Add(QueryOption);
                }
                else
                {
                    LocalQueryOptions.Remove(oldQueryOption);
                    LocalQueryOptions.Add(QueryOption);
                }
            }
            return LocalQueryOptions;
        }

        /// <summary>
        /// Requests an app-only token for the .default scope through a client-secret credential
        /// built from the tenant, client id and secret.
        /// </summary>
        public static async Task<AccessToken> GetAccessTokenNew(ConnectionSettings connectionSettings)
        {
            return await new ClientSecretCredential(connectionSettings.TenantId, connectionSettings.ClientId, connectionSettings.ClientSecret).GetTokenAsync(new TokenRequestContext(new string[] { "https://graph.microsoft.com/.default" }));
        }

        public static async Task<AccessToken> ValidateAccessTokenNew(ConnectionSettings connectionSettings, AccessToken authenticationResult)
        {
            // Fetches a new token when none is held or its expiry is not after the current time;
            // otherwise returns the given token unchanged.
            if (authenticationResult.Token == null || authenticationResult.ExpiresOn <= DateTime.Now)
            {
                authenticationResult = await Common.GetAccessTokenNew(connectionSettings);
            }
            return authenticationResult;
        }

        /// <summary>
        /// MSAL form of the same client-credential request; a new confidential client application
        /// is built on every call.
        /// </summary>
        public static async Task<AuthenticationResult> GetAccessToken(ConnectionSettings connectionSettings)
        {
            return await ConfidentialClientApplicationBuilder.Create(connectionSettings.ClientId)
                                              .WithClientSecret(connectionSettings.ClientSecret)
                                              .WithTenantId(connectionSettings.TenantId)
                                              .WithRedirectUri("http://localhost/")
                                              .Build()
                                              .AcquireTokenForClient(new[] { "https://graph.microsoft.com/.default" })
                                              .ExecuteAsync();
        }

        public static async Task<AuthenticationResult> ValidateAccessToken(ConnectionSettings connectionSettings, AuthenticationResult authenticationResult)
        {
            // Treats a null result or an expired one as needing a fresh token from GetAccessToken.
            if (authenticationResult == null || authenticationResult.ExpiresOn <= DateTime.Now)
            {
                authenticationResult = await Common.GetAccessToken(connectionSettings);
            }
            return authenticationResult;
        }

        public static string GetBaseURL(Microsoft.Graph.GraphServiceClient graphClient)
        {
            // Builds the request for the signed-in-user endpoint only to read its URI. Removing
            // the path leaves scheme and host, and Segments[1] is the first path segment with its
            // trailing slash trimmed. Example: a path of "/abc/me" gives scheme and host plus
            // "/abc".
            var URIuSED = graphClient.Me.ToGetRequestInformation().URI;
            return URIuSED.AbsoluteUri.Replace(URIuSED.AbsolutePath, "") + '/' + URIuSED.Segments[1].Substring(0, URIuSED.Segments[1].Length - 1);
        }
    }
}
