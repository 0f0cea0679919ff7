/*
 * Wraps Microsoft Graph group operations: listing groups, creating them, finding and restoring
 * deleted ones, and adding or removing members. Each method works on the GraphServiceClient handed
 * to the constructor, and Graph 404s are turned into UMSException codes while other OData errors
 * are rethrown. Deleted groups are read through a per-instance cache: GetAllDeletedGroupsAsync
 * fills allDeletedGroups once and sets retreivedAllDeletedGroups, and later calls return that same
 * list.
 */
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.Graph.Models.ODataErrors;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UMS;

namespace Graph.API
{
    public class Groups : CommonGraphFunctions
    {
        /// <summary>
        /// Cache flag for allDeletedGroups; it is set only after every page has been read, so a
        /// failed load is retried from scratch on the next call.
        /// </summary>
        public bool retreivedAllDeletedGroups = false;
        public List<Group> allDeletedGroups = new();

        public Groups(GraphServiceClient graphClient)
        {
            this.graphClient = graphClient;
            allDeletedGroups.Clear();
            retreivedAllDeletedGroups = false;
        }

        public async Task<List<Group>> GetGroupsAsync()
        {
            List<Group> allgroups = new List<Group>();

            var resultPage = await graphClient.Groups.GetAsync((r) =>
            {
                // Only Id and DisplayName are requested, so the other properties of the returned
                // groups are left unset.
                r.QueryParameters.Select = new String[] { "Id", "DisplayName" };
            });

            // The iterator follows the next-page links through every page; returning true from the
            // callback keeps it going.
            await PageIterator<Group, GroupCollectionResponse>
                .CreatePageIterator(graphClient, resultPage, (item) =>
                {
                    allgroups.Add(item);
                    return true;
                })
                .IterateAsync();
            return allgroups;
        }

        public async Task<Group> CreateGroupAsync(Group Group)
        {
            if (Group == null) throw new ArgumentNullException(nameof(Group), "Cannot be null");
            Group? newGroup;
            try
            {
                // The nickname is cleaned before posting, so the 400 fallback below searches with
                // the cleaned value.
                Group.MailNickname = Common.CleanMailNickName(Group.MailNickname!);
                newGroup = await graphClient.Groups.PostAsync(Group);
            }
            catch (ODataError ex)
            {
                // A 400 on create is answered by looking up a group by that mail nickname and
                // returning it instead of failing.
                if (ex.ResponseStatusCode == 400) newGroup = await GetGroupAsync(null, null, Group.MailNickname);
                else throw;
            }
            return newGroup;
        }

        public async Task<List<Group>> GetAllDeletedGroupsAsync()
        {
            if (!retreivedAllDeletedGroups)
            {
                allDeletedGroups.Clear();
                var resultPage = await graphClient.Directory.DeletedItems.GraphGroup.GetAsync();
                await PageIterator<Group, GroupCollectionResponse>
                    .CreatePageIterator(graphClient, resultPage, (item) =>
                    {
                        allDeletedGroups.Add(item);
                        return true;
                    })
                    .IterateAsync();
                retreivedAllDeletedGroups = true;
            }
            return allDeletedGroups;
        }

        public async Task<Group> GetDeletedGroupAsync(string? id = null, string? mail = null, string? mailNickname = null)
        {
            if (String.IsNullOrWhiteSpace(mail) && String.IsNullOrWhiteSpace(id) && String.IsNullOrWhiteSpace(mailNickname)) throw new Exception("mail and id and mailNickname cannot both be null");
            string Filter = "";
            // Only one filter is kept: each later non-null key overwrites the one before, so
            // mailNickname beats mail, which beats id.
            if (id != null) Filter = $"Id eq '{id.Replace("'", "''")}'";
            if (mail != null) Filter = $"endswith(mail,'{mail.Replace("'", "''")}')";
            if (mailNickname != null) Filter = $"mailNickname eq '{mailNickname.Replace("@", "?").Replace("'", "''")}'" + (mailNickname.Contains('@') ? $" or mailNickname eq '{mailNickname[..mailNickname.IndexOf('@')].Replace("'", "''")}'" : "");
            try
            {
                var c = await graphClient.Directory.DeletedItems.GraphGroup.GetAsync((r) =>
                {
                    r.QueryParameters.Count = true;
                    r.QueryParameters.Filter = Filter;
                    // The mail and nickname queries are sent with $count and ConsistencyLevel
                    // eventual, which Graph requires for advanced queries such as endswith.
                    if (mail != null || mailNickname != null) r.Headers.Add("ConsistencyLevel", "eventual");
                });
                if (c.Value.Count == 0) throw new UMSException(UMSExceptionCode.GroupNotFound);
                if (id != null) return c.Value[0];
                if (mail != null) return c.Value.FirstOrDefault(x => x.Mail.Replace(x.Id.Replace("-", ""), "").Equals(mail, StringComparison.OrdinalIgnoreCase)) ?? throw new UMSException(UMSExceptionCode.GroupNotFound);
                if (mailNickname != null) return c.Value[0];
                throw new UMSException(UMSExceptionCode.GroupNotFound);
            }
            catch (ODataError ex)
            {
                if (ex.ResponseStatusCode == 404) throw new UMSException(UMSExceptionCode.GroupNotFound);
                else throw;
            }
        }

        public async Task RestoreDeletedGroupAsync(string id)
        {
            if (String.IsNullOrWhiteSpace(id)) throw new ArgumentNullException("id", "Cannot be null");

            try
            {
                // Restores whatever directory object has this id; a 404 is reported as
                // GroupNotFound.
                await graphClient.Directory.DeletedItems[id].Restore.PostAsync();
            }
            catch (ODataError ex)
            {
                if (ex.ResponseStatusCode == 404) throw new UMSException(UMSExceptionCode.GroupNotFound);
                else throw;
            }
        }

        public async Task AddMemberToGroupAsync(string GroupID, string UserID)
        {
            if (string.IsNullOrWhiteSpace(GroupID)) throw new ArgumentNullException("GroupID", "Cannot be null");
            if (string.IsNullOrWhiteSpace(UserID)) throw new ArgumentNullException("UserID", "Cannot be null");
            try
            {
                // The member reference is the absolute user URL built from the client's base URL,
                // that is base + /users/ + UserID.
                var membersgroup = new ReferenceCreate
                {
                    OdataId = (Common.GetBaseURL(graphClient) + "/users/" + UserID)
                };
                await graphClient.Groups[GroupID].Members.Ref.PostAsync(membersgroup);

            }
            catch (ODataError mex)
            {
                switch (mex.ResponseStatusCode)
                {
                    case 400:
                        //Status Code 400 = Already a member of the group. This state is treated as success.
                        
                        string msg = mex.Error.Message;
                        // Any other 400 message is rethrown unchanged.
                        if (msg.Contains("added object references already exist", StringComparison.OrdinalIgnoreCase)) return;
                        throw;

                    case 404:
                        //No Such Group or user.  
                        await GetGroupAsync(GroupID);
                        throw new UMSException(UMSExceptionCode.UserNotFound);
                        
                    default:
                        throw;
                }
            }

        }

        public async Task RemoveMemberFromGroupAsync(string GroupID, string UserID)
        {
            if (string.IsNullOrWhiteSpace(GroupID)) throw new ArgumentNullException("GroupID", "Cannot be null");
            if (string.IsNullOrWhiteSpace(UserID)) throw new ArgumentNullException("UserID", "Cannot be null");
            try
            {
                await graphClient.Groups[GroupID].Members[UserID].Ref.DeleteAsync();
            }
            catch (ODataError ex)
            {
                if (ex.ResponseStatusCode == 404)
                {
                    // A 404 whose message names the group or the user id is swallowed, so the call
                    // returns normally; other 404s are rethrown.
                    if (ex.Error.Message.Contains(GroupID, StringComparison.OrdinalIgnoreCase)) return;
                    else if (ex.Error.Message.Contains(UserID, StringComparison.OrdinalIgnoreCase)) return;
                    else throw;
                }
                else throw;
            }
        }
    }
}
