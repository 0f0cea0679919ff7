/*
 * Wraps a GraphServiceClient for directory reads and changes: it lists organizations across pages,
 * finds a user by id, UPN or mail, finds a group by id, mail or mail nickname, deletes users and
 * groups, and patches groups. Every method goes through the public graphClient field, so that
 * field must be set before any call. Lookups and deletes turn a Graph 404, or a filter result that
 * is empty or has no match, into a UMSException with a user or group code. Other ODataError
 * failures are rethrown unchanged. Group nickname lookups pass the input through
 * Common.CleanMailNickName before filtering and comparing.
 */
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.Graph.Models.ODataErrors;
using Microsoft.Graph.Users.Item;
using System.IO;
using Microsoft.Kiota.Abstractions;
using UMS;

namespace Graph.API
{
    public class CommonGraphFunctions
    {
        /// <summary>
        /// Shared client used by every method; nothing here creates it, so it stays null until the
        /// caller assigns it.
        /// </summary>
        public GraphServiceClient graphClient;

        public async Task<List<Organization>> GetOrganizations()
        {
            List<Organization> allObjects = new List<Organization>();
            // The first page comes from this request. The page iterator then follows further
            // pages, and the callback returns true so iteration continues through every
            // organization.
            var x = await graphClient.Organization.GetAsync();
            await PageIterator<Organization, OrganizationCollectionResponse>
                .CreatePageIterator(graphClient, x, (item) => { allObjects.Add(item); return true; }).IterateAsync();
            return allObjects;
        }
        /// <summary>
        /// Identifiers are tried in order id, then UPN, then mail, and only the first non-blank one
        /// is used. When properties is given it becomes the $select list.
        /// </summary>
        public async Task<User> GetUserAsync(string id = null, string upn = null, string mail = null, List<string> properties = null)
        {
            if (string.IsNullOrWhiteSpace(upn) && string.IsNullOrWhiteSpace(id) && string.IsNullOrWhiteSpace(mail))
            {
                throw new Exception("UPN, Mail and id cannot all be null");
            }
            // The later match compares UserPrincipalName on the returned users, so the field is
            // added to the caller's list (mutating it) when a UPN lookup selects specific
            // properties; otherwise it would come back unset and the match would fail.
            if (!string.IsNullOrWhiteSpace(upn) && properties != null && !properties.Contains("UserPrincipalName", StringComparer.OrdinalIgnoreCase))
            {
                properties.Add("UserPrincipalName");
            }
            if (!string.IsNullOrWhiteSpace(mail) && properties != null && !properties.Contains("Mail", StringComparer.OrdinalIgnoreCase))
            {
                properties.Add("Mail");
            }
            User user = null;
            if (!string.IsNullOrWhiteSpace(id))
            {
                try
                {
                    user = await graphClient.Users[id].GetAsync(r => r.QueryParameters.Select = properties?.ToArray());
                }
                catch (ODataError e)
                {
                    // A 404 on a direct id lookup is reported as UserNull; any other status
                    // propagates as the original ODataError.
                    if (e.ResponseStatusCode == 404)
                    {
                        throw new UMSException(UMSExceptionCode.UserNull);
                    }
                    else
                    {
                        throw;
                    }
                }
            }
            else if (!string.IsNullOrWhiteSpace(upn))
            {
                var x = await graphClient.Users.GetAsync(r => {
                // Single quotes are doubled to form a valid OData string literal, so O'Neil is
                // sent as 'O''Neil'.
                r.QueryParameters.Filter = "UserPrincipalName eq '" + upn.Replace("'", "''") + "'";
                r.QueryParameters.Select = properties?.ToArray(); 
                r.QueryParameters.Count = true; });
                if (x == null || x.Value.Count == 0)
                {
                    throw new UMSException(UMSExceptionCode.UserNull);
                }
                // The filtered results are checked again with a case-insensitive comparison, and
                // both an empty result and a missing match become UserNull. This branch therefore
                // returns only a user whose UPN equals the input.
                user = x.Value.FirstOrDefault(x => x.UserPrincipalName.Equals(upn, StringComparison.OrdinalIgnoreCase));
                if(user==null)
                {
                    throw new UMSException(UMSExceptionCode.UserNull);
                }
            }
            else if(!string.IsNullOrWhiteSpace(mail))
            {
                var x = await graphClient.Users.GetAsync(r => { 
                r.QueryParameters.Filter = "Mail eq '" + mail.Replace("'", "''") + "'"; 
                r.QueryParameters.Select = properties?.ToArray(); });
                if (x == null || x.Value.Count == 0)
                {
                    throw new UMSException(UMSExceptionCode.UserNull);
                }
                // Same double check as the UPN branch, here on Mail, which the earlier step added
                // to any explicit property list.
                user = x.Value.FirstOrDefault(x => x.Mail.Equals(mail, StringComparison.OrdinalIgnoreCase));
                if (user == null)
                {
                    throw new UMSException(UMSExceptionCode.UserNull);
                }
            }
            return user;
        }
        /// <summary>
        /// A blank id throws ArgumentNullException before any request is made; a 404 from the
        /// delete maps to UserNull.
        /// </summary>
        public async Task DeleteUserAsync(string id)
        {
            if(string.IsNullOrWhiteSpace(id))
            {
                throw new ArgumentNullException("id", "Cannot be null");
            }
            try
            { 
            await graphClient.Users[id].DeleteAsync();
            }
            catch (ODataError e)
            {
                if (e.ResponseStatusCode == 404)
                {
                    throw new UMSException(UMSExceptionCode.UserNull);
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Uses the same precedence as the user lookup: id, then mail, then mailNickname. The
        /// properties list is passed through unchanged as $select.
        /// </summary>
        public async Task<Group> GetGroupAsync(string id = null, string mail = null, string mailNickname = null, List<string> properties = null)
        {
            if (string.IsNullOrWhiteSpace(id) && string.IsNullOrWhiteSpace(mail) && string.IsNullOrWhiteSpace(mailNickname))
            {
                throw new Exception("Mail and ID and mailNickname cannot both be null");
            }
            Group group = null;
            if (!string.IsNullOrWhiteSpace(id))
            {
                try
                {
                    group = await graphClient.Groups[id].GetAsync(r => r.QueryParameters.Select = properties?.ToArray());
                }
                catch (ODataError e)
                {
                    // Direct id lookups map only a 404 to GroupNull and rethrow everything else.
                    if (e.ResponseStatusCode == 404)
                    {
                        throw new UMSException(UMSExceptionCode.GroupNull);
                    }
                    else
                    {
                        throw;
                    }
                }
            }
            else
            {
                GroupCollectionResponse x;
                if (!string.IsNullOrWhiteSpace(mail))
                {
                    x = await graphClient.Groups.GetAsync(r => { 
                    r.QueryParameters.Filter = "mail eq '" + mail.Replace("'", "''") + "'"; 
                    r.QueryParameters.Select = properties?.ToArray(); });
                    if (x == null || x.Value.Count == 0)
                    {
                        throw new UMSException(UMSExceptionCode.GroupNull);
                    }
                    group = x.Value.FirstOrDefault(x => x.Mail.Equals(mail, StringComparison.OrdinalIgnoreCase));
                }
                else 
                {
                    x = await graphClient.Groups.GetAsync(r => {
                    // The nickname is cleaned the same way for the filter and for the client-side
                    // comparison, so a raw "team name" is searched for and matched as "team_name".
                    r.QueryParameters.Filter = "mailnickname eq '" + Common.CleanMailNickName(mailNickname) + "'";
                    r.QueryParameters.Select = properties?.ToArray(); });
                    if (x == null || x.Value.Count == 0)
                    {
                        throw new UMSException(UMSExceptionCode.GroupNull);
                    }
                    group = x.Value.FirstOrDefault(x => x.MailNickname.Equals(Common.CleanMailNickName(mailNickname), StringComparison.OrdinalIgnoreCase));
                }
                // Covers both filter branches: a result set with no case-insensitive match still
                // ends as GroupNull.
                if (group == null)
                {
                    throw new UMSException(UMSExceptionCode.GroupNull);
                }
            }
            return group;
        }
        public async Task DeleteGroupAsync(string id)
        {
            if(string.IsNullOrWhiteSpace(id))
            {
                throw new ArgumentNullException("id", "Cannot be null");
            }
            try
            {
                await graphClient.Groups[id].DeleteAsync();
            }
            catch (ODataError e)
            {
                if (e.ResponseStatusCode == 404)
                {
                    throw new UMSException(UMSExceptionCode.GroupNull);
                }
                else
                {
                    throw;
                }
            }
        }
        /// <summary>
        /// Requires a non-null group with an Id; the object itself is sent as the PATCH body.
        /// </summary>
        public async Task UpdateGroupAsync(Group group)
        {
            if (group == null)
            {
                throw new ArgumentNullException("group", "Cannot be null");
            }
            if (string.IsNullOrWhiteSpace(group.Id))
            {
                throw new ArgumentNullException("Id", "Cannot be null");
            }
            try
            {
                string Id = group.Id;
                // Id is cleared so it is not serialised into the PATCH body. The finally block
                // restores it whether or not the request succeeds, so the caller's object ends up
                // unchanged.
                group.Id = null;
                try
                {
                    await graphClient.Groups[Id].PatchAsync(group);
                }
                finally
                {
                    group.Id = Id;
                }
            }
            catch (ODataError e)
            {
                if (e.ResponseStatusCode == 404)
                {
                    // On update a 404 is reported as GroupNotUpdated rather than GroupNull.
                    throw new UMSException(UMSExceptionCode.GroupNotUpdated);
                }
                else
                {
                    throw;
                }
            }
        }
        /// <summary>
        /// Reads the request body stream to its end, starting from its current position, and
        /// returns it as text.
        /// </summary>
        public string GetRequestInfomationContent(RequestInformation requestInformation)
        {
            Stream stream = requestInformation.Content;
            StreamReader reader = new StreamReader(stream);
            return reader.ReadToEnd();
        }
    }
}
