/*
 * Wraps Microsoft Graph user operations: paged user listings, group membership lookup, immutable
 * ID and UPN changes, enable and disable, passwords, photos, mail sending and mailbox settings.
 * Most methods go through the GraphServiceClient given to the constructor. A few send raw
 * HttpClient requests with a bearer token cached in authenticationResult, which is passed through
 * Common.ValidateAccessToken before each such request. A Graph 404 is usually rethrown as
 * UMSException with MissingEntity, and DoesUserExistAsync turns that code into false. Deleted
 * users are cached in a public list after the first full fetch, guarded by a public flag.
 */
using Azure.Core;
using Azure.Identity;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.Graph.Models.ODataErrors;
using Microsoft.Identity.Client;
using Microsoft.Kiota.Abstractions;
using Microsoft.Kiota.Abstractions.Serialization;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using UMS;

namespace Graph.API
{
    /// <summary>
    /// Calls on one instance share the deleted-user cache and the cached token, so concurrent
    /// callers of the same instance read and replace the same fields.
    /// </summary>
    public class Users : CommonGraphFunctions
    {
        /// <summary>
        /// Set to true only after GetAllDeletedUsersAsync finishes paging. While it is true that
        /// method returns the cached list without calling Graph, so callers must set it back to
        /// false to force a refetch.
        /// </summary>
        public bool retreivedAllDeletedUsers;
        /// <summary>
        /// Returned by reference from GetAllDeletedUsersAsync, so callers get this same list object
        /// and see it cleared and refilled on a later refetch.
        /// </summary>
        public List<User> allDeletedUsers = new List<User>();

        /// <summary>
        /// Null until the first raw HTTP call. Each such call passes the current value to
        /// Common.ValidateAccessToken and stores whatever comes back, so later calls reuse it.
        /// </summary>
        AuthenticationResult authenticationResult;

        /// <summary>
        /// Stores the client in graphClient, which this class does not declare, and resets the
        /// cache flag and token. Clearing the freshly created list has no effect but matches the
        /// reset of the other fields.
        /// </summary>
        public Users(GraphServiceClient graphClient)
        {
            this.graphClient = graphClient;
            allDeletedUsers.Clear();
            retreivedAllDeletedUsers = false;
            authenticationResult = null;
        }
        /// <summary>
        /// Overload resolution sends a call with no arguments here rather than to the overload with
        /// an optional list, because C# prefers the candidate that needs no default values. Only
        /// Id, DisplayName and OnPremisesImmutableId are requested.
        /// </summary>
        public async Task<List<User>> GetAllUsersAsync()
        {
            List<User> allUsers = new List<User>();
            var users = await graphClient.Users
                .GetAsync(r =>
                {
                    r.QueryParameters.Select = new string[] { "Id", "DisplayName", "OnPremisesImmutableId" };
                });

            // GetAsync returns only the first page. The iterator follows the next-page links and
            // hands each user to the callback, which returns true so iteration never stops early.
            var pageIterator = Microsoft.Graph.PageIterator<User, UserCollectionResponse>
                .CreatePageIterator(
                graphClient,
                users,
                    (user) => { allUsers.Add(user); return true; });
            await pageIterator.IterateAsync();
            return allUsers;
        }
        /// <summary>
        /// With a null properties list, Select stays null and no $select is sent, so Graph returns
        /// its default property set.
        /// </summary>
        public async Task<List<User>> GetAllUsersAsync(List<string> properties = null)
        {
            List<User> allUsers = new List<User>();
            var users = await graphClient.Users
                .GetAsync(r =>
                {
                    r.QueryParameters.Select = properties?.ToArray();
                    // Requests $count=true. The count in the response is never read here.
                    r.QueryParameters.Count = true;
                });

            var pageIterator = Microsoft.Graph.PageIterator<User, UserCollectionResponse>
                .CreatePageIterator(
                graphClient,
                users,
                    (user) => { allUsers.Add(user); return true; });
            await pageIterator.IterateAsync();
            return allUsers;
        }
        /// <summary>
        /// Works in two steps. getMemberGroups returns only group IDs, so the groups are then
        /// fetched by ID to obtain Id and DisplayName. If the user is in no groups the loop never
        /// runs and an empty list is returned.
        /// </summary>
        public async Task<List<Group>> GetMemberOfGroups(string ID, bool securityEnabledOnly = false)
        {
            List<Group> AllGroups = new List<Group>();
            Microsoft.Graph.Users.Item.GetMemberGroups.GetMemberGroupsPostRequestBody GMGPostBody = new Microsoft.Graph.Users.Item.GetMemberGroups.GetMemberGroupsPostRequestBody()
            {
                SecurityEnabledOnly = securityEnabledOnly,
            };

            var result = await graphClient.Users[ID].GetMemberGroups.PostAsGetMemberGroupsPostResponseAsync(GMGPostBody);

            // Each pass takes the next 15 IDs and joins them into one filter of "Id eq" clauses
            // separated by or. With 32 IDs, Asked takes the values 0, 15 and 30, giving batches of
            // 15, 15 and 2.
            for (int Asked = 0; Asked < result.Value.Count; Asked += 15)
            {
                //At the time of writing this, Graph only allows 15 clauses for $filter. https://docs.microsoft.com/en-us/graph/query-parameters#filter-parameter

                var Filter = String.Join(" or ", result.Value.Skip(Asked).Take(15).Select(x => "Id eq '" + x + "'").ToArray());
                // Only the first page of each batch query is read. No page iterator is used here.
                var response = await graphClient.Groups.GetAsync(r =>
                {
                    r.QueryParameters.Filter = Filter;
                    r.QueryParameters.Select = new List<string> { "Id", "DisplayName" }.ToArray();
                });

                AllGroups.AddRange(response.Value);
            }
            return AllGroups;
        }
        /// <summary>
        /// When a call passes just two strings, C# picks the two-parameter overload below, which
        /// treats the first string as an object ID. This overload runs only when the id argument is
        /// passed explicitly. A non-blank id skips the lookup entirely.
        /// </summary>
        public async Task SetImmutableIdByUserPrincipalNameAsync(string upn, string newImmutableId, string id = "")
        {
            if (string.IsNullOrWhiteSpace(upn))
            {
                throw new ArgumentNullException(paramName: "upn", message: "Cannot be null");
            }
            if (string.IsNullOrWhiteSpace(newImmutableId))
            {
                throw new ArgumentNullException(paramName: "newImmutableId", message: "Cannot be null");
            }
           
            User currentUser = null;
            // When id is supplied, currentUser stays null, so the later patch carries a null
            // UserPrincipalName.
            if (string.IsNullOrWhiteSpace(id)) //The caller didnt specify an ID we need to look it up
            {
                var users = await graphClient.Users
                     .GetAsync(r =>
                     {
                         // Single quotes are doubled to form an OData string literal. For example,
                         // the input O'Neil becomes 'O''Neil' inside the filter.
                         r.QueryParameters.Filter = "UserPrincipalName eq '" + upn.Replace("'", "''") + "'";
                         r.QueryParameters.Select = new string[] { "Id", "DisplayName", "OnPremisesImmutableId", "UserPrincipalName" };
                     });
                // An empty result raises MissingEntity. A non-empty result with no
                // case-insensitive UPN match leaves currentUser null, which leads to the plain
                // Exception below instead.
                if (users != null && users.Value.Count > 0)
                {
                    currentUser = users.Value.FirstOrDefault(x => string.Equals(x.UserPrincipalName, upn, StringComparison.OrdinalIgnoreCase));
                }
                else
                {
                    throw new UMSException(UMSExceptionCode.MissingEntity);
                }
            }
            // Can only be true after a lookup, because a supplied id skips the lookup and makes
            // the first condition false.
            if (string.IsNullOrWhiteSpace(id) && currentUser == null)
            {
                throw new Exception("User could not be found.");
            }
            string realId = string.IsNullOrWhiteSpace(id) ? currentUser.Id : id;
            User itemToUpdate = new User
            {
                Id = realId,
                OnPremisesImmutableId = newImmutableId,
                UserPrincipalName = currentUser?.UserPrincipalName
            };
            await graphClient.Users[realId].PatchAsync(itemToUpdate);
        }
        /// <summary>
        /// Looks the user up with GetUserAsync, then patches only OnPremisesImmutableId. It targets
        /// the Id returned by that lookup rather than the raw argument.
        /// </summary>
        public async Task SetImmutableIdByUserPrincipalNameAsync(string id, string newImmutableId)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                throw new ArgumentNullException(paramName: "id", message: "Cannot be null");
            }
            if (string.IsNullOrWhiteSpace(newImmutableId))
            {
                throw new ArgumentNullException(paramName: "newImmutableId", message: "Cannot be null");
            }
            var user = await GetUserAsync(id: id);
            var itemToUpdate = new User()
            {
                Id = user.Id,
                OnPremisesImmutableId = newImmutableId
            };
            await graphClient.Users[user.Id].PatchAsync(itemToUpdate);
        }
        /// <summary>
        /// Sends two patches in order. The first rewrites the UPN to its local part plus "@" and
        /// TenantName. The second sets the immutable ID and puts back the UPN that was read before
        /// the first patch.
        /// </summary>
        public async Task ChangeImmutableIdByObjectIDAsync(string id, string newImmutableId, string TenantName = "", bool ShouldBeBase64Encoded = false)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                throw new ArgumentNullException(paramName: "id", message: "Cannot be null");
            }
            if (string.IsNullOrWhiteSpace(newImmutableId))
            {
                throw new ArgumentNullException(paramName: "newImmutableId", message: "Cannot be null");
            }

            User currentUser = await GetUserAsync(id: id);
            // Only the text before the first @ is kept. With local part jane and TenantName T, the
            // first patch sends jane@T. With the default empty TenantName, the UPN sent ends in @.
            User appendDomainToUPN = new User
            {
                Id = currentUser.Id,
                UserPrincipalName = currentUser.UserPrincipalName.Split('@')[0] + "@" + TenantName

            };
            await graphClient.Users[currentUser.Id].PatchAsync(appendDomainToUPN);

            // The optional Utils.Base64Encode step runs after the UPN patch, so only the immutable
            // ID is encoded.
            if (ShouldBeBase64Encoded)
            {
                newImmutableId = Utils.Base64Encode(newImmutableId);
            }
            // currentUser still holds the UPN read at the start, so this patch restores it
            // alongside the new ID.
            var itemToUpdate = new User
            {
                Id = currentUser.Id,
                OnPremisesImmutableId = newImmutableId,
                UserPrincipalName = currentUser.UserPrincipalName
            };
            await graphClient.Users[currentUser.Id].PatchAsync(itemToUpdate);
        }
        /// <summary>
        /// When several identifiers are given, only one is used, in the order upn, then mail, then
        /// id. Only Id and AccountEnabled are requested.
        /// </summary>
        public async Task<bool> IsUserEnabledAsync(string id = null, string upn = null, string mail = null)
        {
            if (String.IsNullOrWhiteSpace(upn) && String.IsNullOrWhiteSpace(id) && String.IsNullOrWhiteSpace(mail))
            {
                throw new System.Exception("UPN, Mail and id cannot all be null");
            }
            List<string> properties = new List<string>() { "Id", "AccountEnabled" };
            User usr = null;
            if (!String.IsNullOrWhiteSpace(upn))
            {
                usr = await GetUserAsync(upn: upn, properties: properties);
            }
            else if (!String.IsNullOrWhiteSpace(mail))
            {
                usr = await GetUserAsync(mail: mail, properties: properties);
            }
            else if (!String.IsNullOrWhiteSpace(id))
            {
                usr = await GetUserAsync(id: id, properties: properties);
            }
            // An absent AccountEnabled value is treated as enabled.
            return usr.AccountEnabled ?? true;
        }
        /// <summary>
        /// Uses the same upn, mail, id precedence as IsUserEnabledAsync. Reaching the return means
        /// the lookup did not throw.
        /// </summary>
        public async Task<bool> DoesUserExistAsync(string id = null, string upn = null, string mail = null)
        {
            if (String.IsNullOrWhiteSpace(upn) && String.IsNullOrWhiteSpace(id) && String.IsNullOrWhiteSpace(mail))
            {
                throw new System.Exception("UPN, Mail and id cannot all be null");
            }
            try
            {
                if (!String.IsNullOrWhiteSpace(upn))
                {
                    await GetUserAsync(upn: upn);
                }
                else if (!String.IsNullOrWhiteSpace(mail))
                {
                    await GetUserAsync(mail: mail);
                }
                else if (!String.IsNullOrWhiteSpace(id))
                {
                    await GetUserAsync(id: id);
                }
                return true;
            }
            catch (UMSException ex)
            {
                // Only MissingEntity means the user does not exist. Any other UMSException code,
                // and every other exception type, propagates to the caller.
                if (ex.ExceptionCode == UMSExceptionCode.MissingEntity)
                {
                    return false;
                }
                throw;
            }
        }
        /// <summary>
        /// Overwrites the caller's MailNickname with the result of Common.CleanMailNickName before
        /// posting. The caller's object is therefore changed even if the post fails. Returns the
        /// user that Graph created.
        /// </summary>
        public async Task<User> CreateUserAsync(User User)
        {
            if (User == null)
            {
                throw new ArgumentNullException(paramName: "User", message: "Cannot be null");
            }
            if (String.IsNullOrWhiteSpace(User.UserPrincipalName))
            {
                throw new ArgumentNullException(paramName: "UserPrincipalName", message: "Cannot be null");
            }
            User.MailNickname = Common.CleanMailNickName(User.MailNickname);
            return await graphClient.Users.PostAsync(User);
        }
        /// <summary>
        /// The whole User object is the PATCH body, so every property the caller set is sent. Id
        /// selects the target user.
        /// </summary>
        public async Task UpdateUserAsync(User User)
        {
            if (User == null)
            {
                throw new ArgumentNullException(paramName: "User", message: "Cannot be null");
            }
            if (String.IsNullOrWhiteSpace(User.Id))
            {
                throw new ArgumentNullException(paramName: "Id", message: "Cannot be null");
            }
            await graphClient.Users[User.Id].PatchAsync(User);
        }
        /// <summary>
        /// Adds DisplayName to the caller's own properties list when missing, so the comparison
        /// below has that property to compare; the caller's list is changed in place. With a null
        /// list no $select is sent.
        /// </summary>
        public async Task<User> GetUserAsyncByDisplayName(string DisplayName, List<string> properties = null)
        {
            if (!String.IsNullOrWhiteSpace(DisplayName))
            {
                if (properties != null)
                {
                    if (!properties.Contains("DisplayName", StringComparer.OrdinalIgnoreCase))
                    {
                        properties.Add("DisplayName");
                    }
                }
            }
            var users = await graphClient.Users
                 .GetAsync(r =>
                 {
                     // A null DisplayName concatenates as empty, giving the filter DisplayName eq
                     // ''.
                     r.QueryParameters.Filter = "DisplayName eq '" + DisplayName?.Replace("'", "''") + "'";
                     r.QueryParameters.Select = properties?.ToArray();
                 });
            // Only the first page is examined. Among the returned users, the first whose
            // DisplayName matches case-insensitively wins, and no match raises MissingEntity.
            if (users == null || users.Value.Count == 0)
            {
                throw new UMSException(UMSExceptionCode.MissingEntity);
            }
            else
            {
                return users.Value.FirstOrDefault(x => x.DisplayName.Equals(DisplayName, StringComparison.OrdinalIgnoreCase))
                    ?? throw new UMSException(UMSExceptionCode.MissingEntity);
            }
        }
        /// <summary>
        /// The first call pages through every deleted user into the shared list and sets the flag.
        /// Later calls return that list unchanged until the flag is reset.
        /// </summary>
        public async Task<List<User>> GetAllDeletedUsersAsync()
        {
            if (!retreivedAllDeletedUsers)
            {
                allDeletedUsers.Clear();
                var deletedUsers = await graphClient.Directory.DeletedItems.GraphUser
                    .GetAsync();

                var pageIterator = Microsoft.Graph.PageIterator<User, UserCollectionResponse>
                    .CreatePageIterator(
                    graphClient,
                    deletedUsers,
                        (user) => { allDeletedUsers.Add(user); return true; });
                await pageIterator.IterateAsync();

                retreivedAllDeletedUsers = true;
            }
            return allDeletedUsers;
        }
        /// <summary>
        /// The check uses IsNullOrWhiteSpace, but the filters below test only for null. When both
        /// id and upn are given, the upn filter replaces the id filter.
        /// </summary>
        public async Task<User> GetDeletedUserAsync(string id = null, string upn = null)
        {
            if (String.IsNullOrWhiteSpace(upn) && String.IsNullOrWhiteSpace(id))
            {
                throw new System.Exception("UPN and ID cannot be null");
            }
            string Filter = "";
            if (id != null)
            {
                Filter = "Id eq '" + id.Replace("'", "''") + "'";
            }
            if (upn != null)
            {
                // endswith is an advanced Graph query, which needs $count and the
                // ConsistencyLevel: eventual header set below.
                Filter = "endswith(UserPrincipalName,'" + upn.Replace("'", "''") + "')";
            }
            try
            {
                var deletedUsers = await graphClient.Directory.DeletedItems.GraphUser
                    .GetAsync(r =>
                    {
                        r.QueryParameters.Count = true;
                        r.QueryParameters.Filter = Filter;
                        if (upn != null)
                        {
                            r.Headers.Add("ConsistencyLevel", new string[] { "eventual" });
                        }
                    });
                // An empty result raises MissingEntity. This exception is not an ODataError, so
                // the catch below does not intercept it.
                if (deletedUsers.Value.Count == 0)
                {
                    throw new UMSException(UMSExceptionCode.MissingEntity);
                }
                if (id != null)
                {
                    return deletedUsers.Value[0];
                }
                if (upn != null)
                {
                    // Removes the user's Id, with its hyphens stripped, from the UPN before
                    // comparing. For example, Id "1a2b-3c" becomes "1a2b3c", and a UPN of
                    // "1a2b3cuser" reduces to "user", which is then compared with upn
                    // case-insensitively.
                    return deletedUsers.Value.FirstOrDefault(x => x.UserPrincipalName.Replace(x.Id.Replace("-", ""), "")
                    .Equals(upn, StringComparison.OrdinalIgnoreCase)) ?? throw new UMSException(UMSExceptionCode.MissingEntity);
                }
                throw new UMSException(UMSExceptionCode.MissingEntity);
            }
            catch (ODataError ex)
            {
                // A Graph 404 becomes MissingEntity. Every other OData error is rethrown
                // unchanged.
                if (ex.ResponseStatusCode == 404)
                {
                    throw new UMSException(UMSExceptionCode.MissingEntity);
                }
                throw;
            }
        }
        /// <summary>
        /// Posts the restore action for the deleted directory item with this id. A 404 becomes
        /// MissingEntity.
        /// </summary>
        public async Task RestoreDeletedUserAsync(string id)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                throw new ArgumentNullException(paramName: "id", message: "Cannot be null");
            }
            try
            {
                await graphClient.Directory.DeletedItems[id].Restore.PostAsync();
            }
            catch (ODataError ex)
            {
                if (ex.ResponseStatusCode == 404)
                {
                    throw new UMSException(UMSExceptionCode.MissingEntity);
                }
                throw;
            }
        }
        /// <summary>
        /// The PATCH body carries only AccountEnabled = true, so no other property of the user is
        /// touched.
        /// </summary>
        public async Task EnableUserAsync(string id)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                throw new ArgumentNullException(paramName: "id", message: "Cannot be null");
            }
            User newUser = new User()
            {
                AccountEnabled = true
            };
            try
            {
                await graphClient.Users[id].PatchAsync(newUser);
            }
            catch (ODataError ex)
            {
                if (ex.ResponseStatusCode == 404)
                {
                    throw new UMSException(UMSExceptionCode.MissingEntity);
                }
                throw;
            }
        }
        /// <summary>
        /// Same as EnableUserAsync but sends AccountEnabled = false.
        /// </summary>
        public async Task DisableUserAsync(string id)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                throw new ArgumentNullException(paramName: "id", message: "Cannot be null");
            }
            User newUser = new User()
            {
                AccountEnabled = false
            };
            try
            {
                await graphClient.Users[id].PatchAsync(newUser);
            }
            catch (ODataError ex)
            {
                if (ex.ResponseStatusCode == 404)
                {
                    throw new UMSException(UMSExceptionCode.MissingEntity);
                }
                throw;
            }
        }
        /// <summary>
        /// The flag is inverted because Graph's property is ShowInAddressList: Hidden true sends
        /// false.
        /// </summary>
        public async Task UpdateHideFromAddressListAsync(string ID, bool Hidden)
        {
            if (string.IsNullOrWhiteSpace(ID))
            {
                throw new ArgumentNullException(paramName: "ID", message: "Cannot be null");
            }
            User newUser = new User()
            {
                ShowInAddressList = !Hidden
            };
            try
            {
                await graphClient.Users[ID].PatchAsync(newUser);
            }
            catch (ODataError ex)
            {
                if (ex.ResponseStatusCode == 404)
                {
                    throw new UMSException(UMSExceptionCode.MissingEntity);
                }
                throw;
            }
        }
        /// <summary>
        /// Reads the whole file into memory and wraps it in ByteArrayContent only to obtain a
        /// stream for the PUT to the photo content. The bytes are sent as they are, without any
        /// re-encoding.
        /// </summary>
        public async Task UploadPictureAsync(string id, string filePath)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                throw new ArgumentNullException(paramName: "id", message: "Cannot be null");
            }
            if (string.IsNullOrWhiteSpace(filePath))
            {
                throw new ArgumentNullException(paramName: "filePath", message: "Cannot be null");
            }
            //Upload the image file
            try
            {
                ByteArrayContent fileStreamContent = new ByteArrayContent(File.ReadAllBytes(filePath));
                Stream streamContent = await fileStreamContent.ReadAsStreamAsync();
                await graphClient.Users[id].Photo.Content.PutAsync(streamContent);
            }
            catch (ODataError ex)
            {
                if (ex.ResponseStatusCode == 404)
                {
                    throw new UMSException(UMSExceptionCode.MissingEntity);
                }
                // Both conditions must hold: the ErrorStorePreconditionFailed code and a message
                // containing that text. Only then is the error reported as MDMNotLicensed, and
                // every other error is rethrown.
                if (ex.IsError(ErrorCodes.ErrorStorePreconditionFailed) && ex.Error.Message.Contains("Accessing service failed", StringComparison.OrdinalIgnoreCase))
                {
                    throw new UMSException(ex.Message, UMSExceptionCode.MDMNotLicensed);
                }
                throw;
            }
        }
        /// <summary>
        /// Same upload path and error mapping as the file overload. An empty array is rejected
        /// along with null.
        /// </summary>
        public async Task UploadPictureAsync(string id, byte[] PictureBytes)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                throw new ArgumentNullException(paramName: "id", message: "Cannot be null");
            }
            if (PictureBytes == null || PictureBytes.Length == 0)
            {
                throw new ArgumentNullException(paramName: "PictureBytes", message: "Cannot be null");
            }

            //Upload the image file
            try
            {
                ByteArrayContent fileStreamContent = new ByteArrayContent(PictureBytes);
                Stream streamContent = await fileStreamContent.ReadAsStreamAsync();
                await graphClient.Users[id].Photo.Content.PutAsync(streamContent);
            }
            catch (ODataError ex)
            {
                if (ex.ResponseStatusCode == 404)
                {
                    throw new UMSException(UMSExceptionCode.MissingEntity);
                }
                if (ex.IsError(ErrorCodes.ErrorStorePreconditionFailed) && ex.Error.Message.Contains("Accessing service failed", StringComparison.OrdinalIgnoreCase))
                {
                    throw new UMSException(ex.Message, UMSExceptionCode.MDMNotLicensed);
                }
                throw;
            }
        }
        /// <summary>
        /// Sends the PUT with HttpClient instead of the Graph SDK. The file is decoded with
        /// System.Drawing and re-encoded as JPEG, so any format that System.Drawing can read is
        /// uploaded as image/jpeg.
        /// </summary>
        private async Task UploadPhotoAsync(string id, string filePath, ConnectionSettings connectionSettings)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                throw new ArgumentNullException(paramName: "id", message: "Cannot be null");
            }
            if (string.IsNullOrWhiteSpace(filePath))
            {
                throw new ArgumentNullException(paramName: "filePath", message: "Cannot be null");
            }
            if (connectionSettings == null)
            {
                throw new ArgumentNullException(paramName: "connectionSettings", message: "Cannot be null");
            }
            if (connectionSettings.TenantId == null)
            {
                throw new ArgumentNullException(paramName: "TenantId", message: "Cannot be null");
            }
            if (connectionSettings.ClientId == null)
            {
                throw new ArgumentNullException(paramName: "ClientId", message: "Cannot be null");
            }
            if (connectionSettings.ClientSecret == null)
            {
                throw new ArgumentNullException(paramName: "ClientSecret", message: "Cannot be null");
            }
            string action = "/users/" + id + "/photo/$value";
            // The token must be refreshed before the Authorization header below is built from it.
            authenticationResult = await Common.ValidateAccessToken(connectionSettings, authenticationResult);

            using (HttpClient client = new HttpClient())
            {
                using (var request = new HttpRequestMessage(HttpMethod.Put, Common.GetBaseURL(graphClient) + action))
                {
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", authenticationResult.AccessToken);
                    using System.Drawing.Image img = System.Drawing.Image.FromFile(filePath);
                    byte[] imageData;
                    using (MemoryStream ms = new MemoryStream())
                    {
                        img.Save(ms, ImageFormat.Jpeg);
                        imageData = ms.ToArray();
                    }
                    request.Content = new ByteArrayContent(imageData);
                    request.Content.Headers.ContentType = new MediaTypeHeaderValue("image/jpeg");

                    var response = await client.SendAsync(request);
                    // A non-success status throws HttpRequestException, which is not translated
                    // into a UMSException here.
                    response.EnsureSuccessStatusCode();
                }
            }
        }
        /// <summary>
        /// Follows the same two-patch order as ChangeImmutableIdByObjectIDAsync, but finds the user
        /// by UPN unless an id is supplied. If the lookup returns no matching user, a plain
        /// Exception is thrown.
        /// </summary>
        public async Task ChangeImmutableIdByUserPrincipalNameAsync(string upn, string newImmutableId, string TenantName = "", string id = "", bool ShouldBeBase64Encoded = false)
        {
            if (string.IsNullOrWhiteSpace(upn))
            {
                throw new ArgumentNullException(paramName: "upn", message: "Cannot be null");
            }
            if (string.IsNullOrWhiteSpace(newImmutableId))
            {
                throw new ArgumentNullException(paramName: "newImmutableId", message: "Cannot be null");
            }
            User currentUser = null;
            if (string.IsNullOrWhiteSpace(id)) //The caller didnt specify an ID we need to look it up
            {
                var users = await graphClient.Users
                    .GetAsync(r =>
                    {
                        r.QueryParameters.Filter = "UserPrincipalName eq '" + upn.Replace("'", "''") + "'";
                        r.QueryParameters.Select = new string[] { "Id", "DisplayName", "OnPremisesImmutableId", "UserPrincipalName" };
                    });
                if (users != null)
                {
                    currentUser = users.Value.FirstOrDefault(x => string.Equals(x.UserPrincipalName, upn, StringComparison.OrdinalIgnoreCase));
                }
                else
                {
                    throw new UMSException(UMSExceptionCode.MissingEntity);
                }
            }
            if (string.IsNullOrWhiteSpace(id) && currentUser == null)
            {
                throw new System.Exception("User could not be found.");
            }
            string realId = string.IsNullOrWhiteSpace(id) ? currentUser.Id : id;
            // When an id was supplied there was no lookup, so the upn argument serves as the UPN
            // to split and restore.
            string currentUpn = currentUser?.UserPrincipalName ?? upn;

            //Before we change the immutable ID we need to remove the domain accociades with the UPN as it conflicts with the onpremises sync rights
            User appendDomainToUPN = new User
            {
                Id = realId,
                UserPrincipalName = currentUpn.Split('@')[0] + "@" + TenantName

            };
            //Call graph to update the user..
            await graphClient.Users[realId].PatchAsync(appendDomainToUPN);

            if (ShouldBeBase64Encoded)
            {
                newImmutableId = Utils.Base64Encode(newImmutableId);
            }

            //now we append the domain and we update the immutableID
            var itemToUpdate = new User
            {
                Id = realId,
                OnPremisesImmutableId = newImmutableId,
                UserPrincipalName = currentUpn
            };
            // The second patch sets the possibly encoded ID and restores currentUpn.
            await graphClient.Users[realId].PatchAsync(itemToUpdate);
        }
        /// <summary>
        /// Sends only a PasswordProfile. The password is checked only with IsNullOrEmpty, so a
        /// whitespace-only password reaches Graph.
        /// </summary>
        public async Task SetPasswordAsync(string id, string password, bool forceChangePasswordNextSignIn = false)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                throw new ArgumentNullException(paramName: "id", message: "Cannot be null");
            }
            if (String.IsNullOrEmpty(password))
            {
                throw new ArgumentNullException(paramName: "password", message: "Cannot be null");
            }
            try
            {
                User passwordUserObject = new User
                {
                    PasswordProfile = new PasswordProfile
                    {
                        ForceChangePasswordNextSignIn = forceChangePasswordNextSignIn,
                        Password = password
                    },
                };
                await graphClient.Users[id].PatchAsync(passwordUserObject);
            }
            catch (ODataError ex)
            {
                if (ex.ResponseStatusCode == 404)
                {
                    throw new UMSException(UMSExceptionCode.MissingEntity);
                }
                throw;
            }
        }
        /// <summary>
        /// Uses Graph's changePassword action, which requires the current password, instead of
        /// patching PasswordProfile as SetPasswordAsync does.
        /// </summary>
        public async Task ChangePasswordAsync(string id, string password, string oldpassword)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                throw new ArgumentNullException(paramName: "id", message: "Cannot be null");
            }
            if (String.IsNullOrWhiteSpace(password))
            {
                throw new ArgumentNullException(paramName: "password", message: "Cannot be null");
            }
            if (String.IsNullOrWhiteSpace(oldpassword))
            {
                throw new ArgumentNullException(paramName: "oldpassword", message: "Cannot be null");
            }
            try
            {
              Microsoft.Graph.Users.Item.ChangePassword.ChangePasswordPostRequestBody ChangePasswordPostRequestBody = new Microsoft.Graph.Users.Item.ChangePassword.ChangePasswordPostRequestBody
              {
                  CurrentPassword = oldpassword,
                  NewPassword = password,
              };

              
              await graphClient.Users[id].ChangePassword
                .PostAsync(ChangePasswordPostRequestBody);
            }
            catch (ODataError ex)
            {
                if (ex.ResponseStatusCode == 404)
                {
                    throw new UMSException(UMSExceptionCode.MissingEntity);
                }
                throw;
            }
        }
        /// <summary>
        /// Filters on the server for disabled accounts and pages through every result, the same way
        /// GetAllUsersAsync does.
        /// </summary>
        public async Task<List<User>> GetAllDisabledUsersAsync()
        {
            List<User> allUsers = new List<User>();
            var users = await graphClient.Users
                 .GetAsync(r =>
                 {
                     r.QueryParameters.Filter = "accountEnabled eq false";
                     r.QueryParameters.Select = new string[] { "Id", "DisplayName", "OnPremisesImmutableId", "AccountEnabled" };
                 });

            var pageIterator = Microsoft.Graph.PageIterator<User, UserCollectionResponse>
                .CreatePageIterator(
                graphClient,
                users,
                    (user) => { allUsers.Add(user); return true; });
            await pageIterator.IterateAsync();
            return allUsers;
        }
        public async Task SendMail(string SendFromUserGuid, Microsoft.Graph.Users.Item.SendMail.SendMailPostRequestBody message)
        {
            if (string.IsNullOrWhiteSpace(SendFromUserGuid))
            {
                throw new ArgumentNullException(paramName: "SendFromUserGuid", message: "Cannot be null");
            }
            if (message == null)
            {
                throw new ArgumentNullException(paramName: "message", message: "Cannot be null");
            }
            // Requires at least one of the To, Cc or Bcc collections to be non-null. An empty
            // collection still passes this check.
            if (message.Message.ToRecipients == null && message.Message.BccRecipients == null && message.Message.CcRecipients == null)
            {
                // The single-string ArgumentNullException constructor treats this text as the
                // parameter name, not as the message.
                throw new ArgumentNullException(paramName: "Recipients cannot be null");
            }
            try
            {
                await graphClient.Users[SendFromUserGuid].SendMail.PostAsync(message);
            }
            catch (ODataError ex)
            {
                if (ex.ResponseStatusCode == 404)
                {
                    // Unlike the other methods, the Graph message text is kept in the
                    // MissingEntity exception.
                    throw new UMSException(ex.Message, UMSExceptionCode.MissingEntity);
                }
                throw;
            }
        }
        /// <summary>
        /// Sends a raw PATCH to the mailbox settings endpoint. The JSON body is built by string
        /// concatenation with TimeZone inserted verbatim. connectionSettings is not checked here
        /// before it is passed on for the token.
        /// </summary>
        public async Task UpdateMailBoxSettingTimeZoneAsync(string id, string TimeZone, ConnectionSettings connectionSettings)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                throw new ArgumentNullException(paramName: "id", message: "Cannot be null");
            }
            if (string.IsNullOrWhiteSpace(TimeZone))
            {
                throw new ArgumentNullException(paramName: "TimeZone", message: "Cannot be null or blank");
            }
            var Uri = new Uri(Common.GetBaseURL(graphClient) + "/users/" + id + "/MailboxSettings");

            authenticationResult = await Common.ValidateAccessToken(connectionSettings, authenticationResult);

            using (HttpClient client = new HttpClient())
            {
                using (var request = new HttpRequestMessage(HttpMethod.Patch, Uri))
                {
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", authenticationResult.AccessToken);

                    var body = @"
{
    ""timeZone"": """ + TimeZone + @"""
}
";
                    string result = "";
                    try
                    {
                        request.Content = new StringContent(body, Encoding.UTF8, "application/json");
                        var response = await client.SendAsync(request);
                        // The body is read before EnsureSuccessStatusCode, so when that throws,
                        // result already holds the server's error text for the MissingEntity
                        // exception.
                        result = await response.Content.ReadAsStringAsync();
                        response.EnsureSuccessStatusCode();
                    }
                    catch (HttpRequestException ex)
                    {
                        if (ex.StatusCode == System.Net.HttpStatusCode.NotFound)
                        {
                            throw new UMSException(result, ex, UMSExceptionCode.MissingEntity);
                        }
                        // Every non-404 HTTP failure becomes OperationFailed, with the original
                        // exception attached.
                        throw new UMSException(UMSExceptionCode.OperationFailed, ex);
                    }
                }
            }
        }
        /// <summary>
        /// Sends two PATCHes: first the locale, then a date and time format chosen from that
        /// locale. The second one is sent only when the first response body contains the text
        /// locale, and it reuses the token without validating it again.
        /// </summary>
        public async Task UpdateMailBoxSettingLanguageAsync(string id, Microsoft.Graph.Models.MailboxSettings mailboxSettings, ConnectionSettings connectionSettings)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                throw new ArgumentNullException(paramName: "id", message: "Cannot be null");
            }
            if (mailboxSettings == null)
            {
                throw new ArgumentNullException(paramName: "mailboxSettings", message: "Cannot be null");
            }
            var Uri = new Uri(Common.GetBaseURL(graphClient) + "/users/" + id + "/MailboxSettings");

            authenticationResult = await Common.ValidateAccessToken(connectionSettings, authenticationResult);
            string result = "";
            using (HttpClient client = new HttpClient())
            {
                using (var request = new HttpRequestMessage(HttpMethod.Patch, Uri))
                {
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", authenticationResult.AccessToken);

                    // Language.Locale is read without a null check and inserted into the JSON
                    // verbatim.
                    var body = @"
{
    ""language"": {
        ""locale"": """ + mailboxSettings.Language.Locale + @"""
    }
}
";
                    try
                    {
                        request.Content = new StringContent(body, Encoding.UTF8, "application/json");
                        var response = await client.SendAsync(request);
                        result = await response.Content.ReadAsStringAsync();
                        response.EnsureSuccessStatusCode();
                    }
                    catch (HttpRequestException ex)
                    {
                        if (ex.StatusCode == System.Net.HttpStatusCode.NotFound)
                        {
                            throw new UMSException(result, ex, UMSExceptionCode.MissingEntity);
                        }
                        throw new UMSException(UMSExceptionCode.OperationFailed, ex);
                    }
                }
            }
            if (result != null)
            {
                if (result.Contains("locale", StringComparison.OrdinalIgnoreCase))
                {
                    using (HttpClient client = new HttpClient())
                    {
                        using (var request = new HttpRequestMessage(HttpMethod.Patch, Uri))
                        {
                            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", authenticationResult.AccessToken);
                            // These defaults apply to every locale not listed in the switch. For
                            // example, "en-GB" sends yyyy-MM-dd and h:mm tt.
                            var dateFormat = "yyyy-MM-dd";
                            var timeFormat = "h:mm tt";
                            // Only two locales are mapped. For example, "de-DE" sends dateFormat
                            // dd.MM.yyyy and timeFormat HH:mm, and "da-DK" sends dd-MM-yyyy and
                            // HH:mm.
                            switch (mailboxSettings.Language.Locale)
                            {
                                case "da-DK":
                                    dateFormat = "dd-MM-yyyy";
                                    timeFormat = "HH:mm";
                                    break;

                                case "de-DE":
                                    dateFormat = "dd.MM.yyyy";
                                    timeFormat = "HH:mm";
                                    break;
                            }

                            var body2 = @"
{
    ""dateFormat"": """ + dateFormat + @""",
    ""timeFormat"": """ + timeFormat + @"""
}
";
                            try
                            {
                                request.Content = new StringContent(body2, Encoding.UTF8, "application/json");
                                var response = await client.SendAsync(request);
                                // result is overwritten with the second response body, which only
                                // feeds the 404 message below.
                                result = await response.Content.ReadAsStringAsync();
                                response.EnsureSuccessStatusCode();
                            }
                            catch (HttpRequestException ex)
                            {
                                if (ex.StatusCode == System.Net.HttpStatusCode.NotFound)
                                {
                                    throw new UMSException(result, ex, UMSExceptionCode.MissingEntity);
                                }
                                throw new UMSException(UMSExceptionCode.OperationFailed, ex);
                            }
                        }
                    }
                }
            }
        }
}
}
