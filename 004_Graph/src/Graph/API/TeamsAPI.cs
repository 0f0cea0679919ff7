/*
 * Wraps Microsoft Graph calls for Microsoft 365 groups and the teams built on them: listing and
 * reading teams, creating groups, attaching a team to a group from a template, updating,
 * archiving, and adding or removing people. Every request goes through the GraphServiceClient held
 * in the inherited graphClient field, which the constructor sets. A team is addressed by the same
 * id as its group, so a group made by CreateGroupAsync is later passed by id to
 * AddTeamToGroupAsync, and the membership methods take that id. Graph ODataError responses are
 * mostly turned into UMSException codes (NOT_FOUND, NOT_FOUND_TEAM, TEAM_OWNER_NOT_FOUND,
 * USERNAME_EXIST, USER_ALREADY_EXIST). Some "already exists" or "already gone" cases are treated
 * as success so repeated calls do not fail.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Microsoft.Graph;
using Azure.Identity;

using UMS.Common.Office_365;
using UMS;
using Microsoft.Graph.Models;
using Microsoft.Graph.Models.ODataErrors;
using System.Net.Http;
using Microsoft.Kiota.Abstractions;

namespace Graph.API
{
    /// <summary>
    /// Methods related to Microsoft teams
    /// </summary>
    public class TeamsAPI : CommonGraphFunctions
    {
        /// <summary>
        /// Needs a client whose base URL Common.GetBaseURL can read, since the bind URLs built
        /// below start with it.
        /// </summary>
        public TeamsAPI(GraphServiceClient graphClient)
        {
            // Sets the inherited field that every method here sends its requests through.
            this.graphClient = graphClient;
        }

        /// <summary>
        /// This method will get all teams
        /// </summary>
        public async Task<List<Group>> GetTeamsAsync()
        {
            // Filled by the page iterator callback. With no matching groups it is returned empty.
            List<Group> allGroups = new List<Group>();


            var groups = await graphClient.Groups.GetAsync((r) =>
            {
                // Keeps only groups whose resourceProvisioningOptions contain 'Team', meaning
                // groups with a team provisioned on them.
                r.QueryParameters.Filter = "resourceProvisioningOptions/Any(x:x eq 'Team')";
                // Only Id and DisplayName are requested, so other properties of the returned Group
                // objects stay null.
                r.QueryParameters.Select = new string[] { "Id", "DisplayName" };
            });
            // The first GetAsync returns only the first page. The iterator follows the next-page
            // links so that groups beyond that page are also collected.
            var pagingIterator = PageIterator<Group, GroupCollectionResponse>.CreatePageIterator(
                graphClient,
                groups,
                (group) =>
                {
                    allGroups.Add(group);
                    // Returning true tells the iterator to keep going. Returning false would stop
                    // it after the current item.
                    return true;
                });
            await pagingIterator.IterateAsync();

            return allGroups;
        }

        /// <summary>
        /// This method will get a specific team
        /// </summary>
        public async Task<Team> GetTeamAsync(string TeamID)
        {
            // Only null is rejected. An empty or whitespace id goes on to Graph and fails there.
            if (TeamID == null)
            {
                throw new ArgumentNullException("TeamID", "Cannot be null");
            }

            try
            {
                Team team = await graphClient.Teams[TeamID].GetAsync();

                return team;
            }
            catch (ODataError teamsError)
            {
                // A missing team becomes UMSException NOT_FOUND. Other Graph errors keep their
                // original type and stack through the bare throw.
                if (teamsError.ResponseStatusCode == 404)
                {
                    throw new UMSException(UMSExceptionCode.NOT_FOUND);
                }
                throw;
            }
        }

        /// <summary>
        /// This method will create a Team
        /// </summary>
        public async Task<Group> CreateGroupAsync(TeamTypes teamType, Group group)
        {


            // The caller's group object is changed in place: GroupTypes, Visibility and
            // AdditionalData are overwritten for every supported team type.
            if (group == null)
            {
                throw new ArgumentNullException("group", "Cannot be null");
            }

            Group newGroup;
            try
            {
                // All supported types make a Unified group. Standard and EducationStaff differ
                // only in visibility (Public vs Private). EducationPLC and Custom use the same
                // private settings with the longer option list. TeamTypes.Class has no case here
                // and ends in the default ArgumentException.
                switch (teamType)
                {
                    case TeamTypes.Standard:
                        group.GroupTypes = new List<string>() { "Unified" };
                        group.Visibility = "Public";
                        // Assigning a new dictionary replaces any AdditionalData the caller set.
                        // resourceBehaviorOptions travels as an extra JSON property on the POST
                        // body.
                        group.AdditionalData = new Dictionary<string, object>()
                        {
                            {"resourceBehaviorOptions", new List<string>(){
                                "HideGroupInOutlook",
                                "SubscribeMembersToCalendarEventsDisabled",
                                "WelcomeEmailDisabled",
                                "UnifiedGroupWelcomeMessageEnabled"
                            }
                            }

                        };
                        break;
                    case TeamTypes.EducationStaff:
                        group.GroupTypes = new List<string>() { "Unified" };
                        group.Visibility = "Private";
                        group.AdditionalData = new Dictionary<string, object>()
                        {
                            {"resourceBehaviorOptions", new List<string>(){
                                "HideGroupInOutlook",
                                "SubscribeMembersToCalendarEventsDisabled",
                                "WelcomeEmailDisabled",
                                "UnifiedGroupWelcomeMessageEnabled"
                            }
                            }

                        };
                        break;
                    case TeamTypes.EducationPLC:
                        group.GroupTypes = new List<string>() { "Unified" };
                        group.Visibility = "Private";
                        group.AdditionalData = new Dictionary<string, object>()
                        {
                            {"resourceBehaviorOptions", new List<string>(){
                                "HideGroupInOutlook",
                                "SubscribeMembersToCalendarEventsDisabled",
                                "ConnectorsDisabled",
                                "WelcomeEmailDisabled",
                                "SubscriptionDisabled",
                                "ReportToOriginatorDisabled",
                                "ProfessionalLearningCommunityGroup",
                                "UnifiedGroupWelcomeMessageEnabled"
                            }
                            }

                        };
                        break;
                    case TeamTypes.Custom:
                        group.GroupTypes = new List<string>() { "Unified" };
                        group.Visibility = "Private";
                        group.AdditionalData = new Dictionary<string, object>()
                        {
                            {"resourceBehaviorOptions", new List<string>(){
                                "HideGroupInOutlook",
                                "SubscribeMembersToCalendarEventsDisabled",
                                "ConnectorsDisabled",
                                "WelcomeEmailDisabled",
                                "SubscriptionDisabled",
                                "ReportToOriginatorDisabled",
                                "ProfessionalLearningCommunityGroup",
                                "UnifiedGroupWelcomeMessageEnabled"
                            }
                            }

                        };
                        break;
                    default:
                        // This ArgumentException is not an ODataError, so the catch below does not
                        // handle it and it reaches the caller.
                        throw new ArgumentException("Team type not supported. Teamtype = " + teamType.ToString());
                }
                newGroup = await graphClient.Groups.PostAsync(group);
            }
            catch (ODataError gError)
            {
                // A 400 is treated as a possible duplicate. The group is looked up by its
                // MailNickname, and if found it is returned as if it had just been created.
                if (gError.ResponseStatusCode == 400)
                {
                    // If the nickname lookup throws UMSException, the original Graph message is
                    // kept and reported with code USER_ALREADY_EXIST.
                    try { newGroup = await GetGroupAsync(mailNickname: group.MailNickname); }
                    catch (UMSException) { throw new UMSException(gError.Message , UMSExceptionCode.USER_ALREADY_EXIST); }
                }
                else
                {
                    throw;
                }
            }
            return newGroup;
        }


        /// <summary>
        /// This method will create a new Microsoft teams
        /// </summary>
        public async Task<Team> AddTeamToGroupAsync(TeamTypes teamType, string GroupID, string TemplateID = null)
        {
            if (GroupID == null)
            {
                throw new ArgumentNullException("GroupID", "Cannot be null");
            }

            // TemplateID is only required for Custom. For the other types it is ignored, because
            // their template names are fixed below.
            if (TemplateID == null && teamType == TeamTypes.Custom)
            {
                throw new ArgumentNullException("TemplateID", "Cannot be null");
            }

            // Fetched once and reused in both bind URLs. For GroupID "abc" the group bind becomes
            // baseURL + "/groups('abc')".
            String baseURL = Common.GetBaseURL(graphClient);

            try
            {
                Team team;
                // Each case builds a Team with no properties of its own. The template and the
                // existing group are passed only as @odata.bind links in AdditionalData, so the
                // group must already exist.
                switch (teamType)
                {
                    case TeamTypes.Class:
                        team = new Team
                        {
                            AdditionalData = new Dictionary<string, object>()
                        {
                            {"template@odata.bind", baseURL + "/teamsTemplates('educationClass')"},
                            {"group@odata.bind", baseURL + "/groups('" + GroupID + "')"}
                        }
                        };
                        break;
                    case TeamTypes.Standard:
                        team = new Team
                        {
                            AdditionalData = new Dictionary<string, object>()
                        {
                            {"template@odata.bind", baseURL + "/teamsTemplates('standard')"},
                            {"group@odata.bind", baseURL + "/groups('" + GroupID + "')"}
                        }
                        };
                        break;
                    case TeamTypes.EducationStaff:
                        team = new Team
                        {
                            AdditionalData = new Dictionary<string, object>()
                        {
                            {"template@odata.bind", baseURL + "/teamsTemplates('educationStaff')"},
                            {"group@odata.bind", baseURL + "/groups('" + GroupID + "')"}
                        }
                        };
                        break;
                    case TeamTypes.EducationPLC:
                        team = new Team
                        {
                            AdditionalData = new Dictionary<string, object>()
                        {
                            {"template@odata.bind", baseURL + "/teamsTemplates('educationProfessionalLearningCommunity')"},
                            {"group@odata.bind", baseURL + "/groups('" + GroupID + "')"}
                        }
                        };
                        break;
                    case TeamTypes.Custom:
                        team = new Team
                        {
                            AdditionalData = new Dictionary<string, object>()
                        {
                            {"template@odata.bind", baseURL + "/teamsTemplates('" + TemplateID + "')"},
                            {"group@odata.bind", baseURL + "/groups('" + GroupID + "')"}
                        }
                        };
                        break;
                    default:
                        throw new ArgumentException("Team type not supported. Teamtype = " + teamType.ToString());
                }

                // Overwrites the local with whatever PostAsync returns, and that value is what the
                // caller receives.
                team = await graphClient.Teams.PostAsync(team);
                return team;
            }
            catch (ODataError teamsError)
            {
                // Besides the 404 case, only two cases are matched, by error code plus message
                // text: a missing owner becomes TEAM_OWNER_NOT_FOUND, and an existing team is
                // fetched and returned. Adding a team to a group twice therefore succeeds.
                if (teamsError.ResponseStatusCode == 404)
                {
                    throw new UMSException(UMSExceptionCode.NOT_FOUND);
                }
                else if (teamsError.IsError(ErrorCodes.BadRequest) && teamsError.Error.Message.Contains("Team owner not found for group", StringComparison.OrdinalIgnoreCase))
                {
                    throw new UMSException(UMSExceptionCode.TEAM_OWNER_NOT_FOUND);
                }
                else if (teamsError.IsError(ErrorCodes.Conflict) && teamsError.Error.Message.Contains("Team already exists", StringComparison.OrdinalIgnoreCase))
                {
                    // The existing team is read through the group path, since it has the same id
                    // as the group.
                    return await graphClient.Groups[GroupID].Team.GetAsync();
                }
                throw;
            }
        }

        /// <summary>
        /// This method will get the team on a group
        /// </summary>
        public async Task<Team> GetTeamOnGroupAsync(string ID)
        {

            if (ID == null)
            {
                throw new ArgumentNullException("ID", "Cannot be null");
            }

            try
            {
                Team team = await graphClient.Groups[ID].Team.GetAsync();

                return team;
            }
            catch (ODataError teamError)
            {
                // A 404 here cannot tell a missing group from a group without a team. The group
                // read below decides which one it is.
                if (teamError.ResponseStatusCode == 404)
                {
                    try
                    {
                        // Only whether this call throws matters. A 404 means the group itself is
                        // missing, and any other failure is rethrown as is.
                        var group = await graphClient.Groups[ID].GetAsync();
                    }
                    catch (ODataError eror)
                    {
                        if (eror.ResponseStatusCode == 404)
                        {
                            throw new UMSException(UMSExceptionCode.NOT_FOUND);
                        }
                        throw;
                    }
                    // The group exists but has no team. The Graph error is kept as the inner
                    // exception.
                    throw new UMSException("No Team is added to group.", teamError, UMSExceptionCode.NOT_FOUND_TEAM);

                }                
                else if (teamError.IsError(ErrorCodes.BadRequest) && teamError.Error.Message.Contains("Team owner not found for group", StringComparison.OrdinalIgnoreCase))
                {
                    throw new UMSException(UMSExceptionCode.TEAM_OWNER_NOT_FOUND);
                }
                else if (teamError.IsError(ErrorCodes.Conflict) && teamError.Error.Message.Contains("Team already exists", StringComparison.OrdinalIgnoreCase))
                {
                    // This branch re-reads the same endpoint whose call just failed.
                    return await graphClient.Groups[ID].Team.GetAsync();
                }
                throw;
            }
        }

        /// <summary>
        /// This method will update
        /// </summary>
        public async Task UpdateTeamAsync(Team team)
        {

            if (team == null)
            {
                throw new ArgumentNullException("team", "Cannot be null");
            }

            // The id is checked separately because it is used as the request path, not sent in the
            // body.
            if (String.IsNullOrWhiteSpace(team.Id))
            {
                throw new ArgumentNullException("Id", "Cannot be null");
            }


            try
            {
                var id = team.Id;
                // The Id is cleared so that it is not serialized into the PATCH body.
                team.Id = null;
                try { await graphClient.Teams[id].PatchAsync(team); }
                finally { team.Id = id; }
            }
            catch (ODataError teamsError)
            {
                if (teamsError.ResponseStatusCode == 404)
                {
                    throw new UMSException(UMSExceptionCode.NOT_FOUND);
                }
                throw;
            }
        }

        /// <summary>
        /// This method will archive a teams
        /// </summary>
        public async Task ArchiveTeamAsync(string GroupID, bool MembersReadOnly = false)
        {
            if (GroupID == null)
            {
                throw new ArgumentNullException("GroupID", "Cannot be null");
            }

            try
            {
                // MembersReadOnly is passed to ShouldSetSpoSiteReadOnlyForMembers. With true, the
                // archived team's SharePoint site also becomes read-only for members.
                Microsoft.Graph.Teams.Item.Archive.ArchivePostRequestBody archive = new Microsoft.Graph.Teams.Item.Archive.ArchivePostRequestBody()
                {
                    ShouldSetSpoSiteReadOnlyForMembers = MembersReadOnly
                };

                // The team is addressed by the group id.
                await graphClient.Teams[GroupID].Archive.PostAsync(archive);
            }
            catch (ODataError teamsError)
            {
                if (teamsError.ResponseStatusCode == 404)
                {                    
                    throw new UMSException(UMSExceptionCode.NOT_FOUND);
                }
                throw;
            }
        }

        /// <summary>
        /// This method will unarchvie a teams
        /// </summary>
        public async Task UnArchiveTeamAsync(string GroupID)
        {
            if (GroupID == null)
            {
                throw new ArgumentNullException("GroupID", "Cannot be null");
            }

            try
            {
                // The request has no body. A 404 from it is reported as NOT_FOUND.
                await graphClient.Teams[GroupID].Unarchive.PostAsync();
            }
            catch (ODataError teamsError)
            {
                if (teamsError.ResponseStatusCode == 404)
                {
                    throw new UMSException(UMSExceptionCode.NOT_FOUND);
                }
                throw;
            }
        }

        /// <summary>
        /// Owner handling in the add methods first runs the member step and then adds the owner
        /// link. Member only runs the first step.
        /// </summary>
        public enum Role { Member, owner }

        /// <summary>
        /// This method will add a member to a team
        /// </summary>
        public async Task AddPersonToTeamAsync(string GroupID, string UserID, bool TeamExists, Role role)
        {


            if (String.IsNullOrWhiteSpace(GroupID))
            {
                throw new ArgumentNullException("GroupID", "Cannot be null");
            }

            if (String.IsNullOrWhiteSpace(UserID))
            {
                throw new ArgumentNullException("UserID", "Cannot be null");
            }

            try
            {
                if (TeamExists)
                {
                    ConversationMember member = new ConversationMember
                    {
                        OdataType = "#microsoft.graph.aadUserConversationMember",
                        Roles = new List<string>()
                        {
                            "member"
                        },
                        AdditionalData = new Dictionary<string, object>()
                        {
                            {"user@odata.bind", Common.GetBaseURL(graphClient) + "/users('" + UserID + "')"}
                        }
                    };

                    await graphClient.Teams[GroupID].Members.PostAsync(member);
                }
                else
                {
                    ReferenceCreate newUser = new ReferenceCreate()
                    {
                        OdataId = Common.GetBaseURL(graphClient) + "/users/" + UserID
                    };
                    await graphClient.Groups[GroupID].Members.Ref.PostAsync(newUser);
                }
            }
            catch (ODataError agroupMemberError)
            {
                switch (agroupMemberError.ResponseStatusCode)
                {
                    case 404:
                        // Graph's 404 text is searched for the ids to find out which object is
                        // missing. GetTeamAsync throws NOT_FOUND when the team is absent, and
                        // otherwise the group is checked. If both lookups succeed, USERNAME_EXIST
                        // is thrown.
                        if (agroupMemberError.Error.Message.Contains(GroupID, StringComparison.OrdinalIgnoreCase))
                        {
                            await GetTeamAsync(GroupID);
                            var x = await GetGroupAsync(GroupID);
                            throw new UMSException(UMSExceptionCode.USERNAME_EXIST);
                        }
                        else if (agroupMemberError.Error.Message.Contains(UserID, StringComparison.OrdinalIgnoreCase))
                        {
                            // The message names the user, so the user is taken as the missing
                            // object. It is reported as USERNAME_EXIST.
                            throw new UMSException(UMSExceptionCode.USERNAME_EXIST);
                        }
                        else
                        {
                            // The message names neither id. A missing team surfaces as NOT_FOUND
                            // from GetTeamAsync; otherwise the original 404 is rethrown.
                            await GetTeamAsync(GroupID);
                            throw;
                        }
                    case 400:
                        // An already-present member ends the call for Role.Member. For an owner,
                        // the break lets the code fall through to the owner step below.
                        if (agroupMemberError.IsError(ErrorCodes.AlreadyExists))
                        {
                            if (role == Role.Member) return;

                        }
                        else
                        {
                            throw;
                        }
                        break;
                    case 403:
                        if (agroupMemberError.IsError(ErrorCodes.Forbidden))
                        {
                            // For a locked team, the member is added through the group membership
                            // endpoint instead. After the break, execution continues into the
                            // owner step when role is owner.
                            if(agroupMemberError.Error.Message.Contains("OperationDeniedAsTeamIsLocked", StringComparison.OrdinalIgnoreCase))
                            {
                                await AddPersonToGroupAsync(GroupID, UserID, role);
                            }
                            else
                            {
                                throw;
                            }
                        }
                        else
                        {
                            throw;
                        }
                        break;
                    default:
                        throw;
                }
            }

            // Reached only when the member step succeeded or one of its errors was tolerated.
            if (role == Role.owner)
            {
                try
                {
                    if (TeamExists)
                    {
                        // Same user binding as the member post, but with the owner role, so Teams
                        // upgrades the user's role rather than adding a second entry.
                        ConversationMember owner = new AadUserConversationMember
                        {
                            Roles = new List<string>()
                            {
                                "owner"
                            },
                            AdditionalData = new Dictionary<string, object>()
                            {
                                {"user@odata.bind", Common.GetBaseURL(graphClient) + "/users('" + UserID + "')"}
                            }
                        };

                        await graphClient.Teams[GroupID].Members.PostAsync(owner);
                    }
                    else
                    {
                        ReferenceCreate newUser = new ReferenceCreate()
                        {
                            OdataId = Common.GetBaseURL(graphClient) + "/users/" + UserID
                        };
                        // Without a team, ownership is a separate link on the group's Owners
                        // collection.
                        await graphClient.Groups[GroupID].Owners.Ref.PostAsync(newUser);
                    }

                }
                catch (ODataError groupOwnerError)
                {
                    switch (groupOwnerError.ResponseStatusCode)
                    {
                        case 404:
                            // The same 404 interpretation as in the member step, applied to the
                            // owner request.
                            if (groupOwnerError.Error.Message.Contains(GroupID, StringComparison.OrdinalIgnoreCase))
                            {
                                await GetTeamAsync(GroupID);
                                await GetGroupAsync(GroupID);
                                throw new UMSException(UMSExceptionCode.USERNAME_EXIST);
                            }
                            else if (groupOwnerError.Error.Message.Contains(UserID, StringComparison.OrdinalIgnoreCase))
                            {
                                throw new UMSException(UMSExceptionCode.USERNAME_EXIST);
                            }
                            else
                            {
                                await GetTeamAsync(GroupID);
                                throw;
                            }
                        case 400:
                            // The user is already an owner, so there is nothing left to do.
                            if (groupOwnerError.IsError(ErrorCodes.AlreadyExists))
                            {
                                return;
                            }
                            else
                            {
                                throw;
                            }
                        case 403:
                            if (groupOwnerError.IsError(ErrorCodes.Forbidden))
                            {
                                if (groupOwnerError.Error.Message.Contains("OperationDeniedAsTeamIsLocked", StringComparison.OrdinalIgnoreCase))
                                {
                                    // A locked team falls back to the group endpoints. For an
                                    // owner, that method adds both the member link and the owner
                                    // link.
                                    await AddPersonToGroupAsync(GroupID, UserID, role);
                                }
                                else
                                {
                                    throw;
                                }
                            }
                            else
                            {
                                throw;
                            }
                            break;
                        default:
                            throw;
                    }
                }
            }
        }

        /// <summary>
        /// This method will add a member to a group
        /// </summary>
        public async Task AddPersonToGroupAsync(string GroupID, string UserID, Role role)
        {

            if (String.IsNullOrWhiteSpace(GroupID))
            {
                throw new ArgumentNullException("GroupID", "Cannot be null");
            }

            if (String.IsNullOrWhiteSpace(UserID))
            {
                throw new ArgumentNullException("UserID", "Cannot be null");
            }

            try
            {
                ReferenceCreate newUser = new ReferenceCreate()
                {
                    OdataId = Common.GetBaseURL(graphClient) + "/users/" + UserID
                };
                await graphClient.Groups[GroupID].Members.Ref.PostAsync(newUser);
            }
            catch (ODataError groupMemberError)
            {
                switch (groupMemberError.ResponseStatusCode)
                {
                    case 404:
                        // If GetGroupAsync does not throw, the group exists, and the 404 is put
                        // down to the user. It is reported as USERNAME_EXIST.
                        await GetGroupAsync(GroupID);
                        throw new UMSException(UMSExceptionCode.USERNAME_EXIST);
                    case 400:
                        if (groupMemberError.IsError(ErrorCodes.AlreadyExists))
                        {
                            // Existing membership is fine for a member. For an owner, the break
                            // carries on to add the owner link.
                            if (role == Role.Member) return;
                        }
                        else
                        {
                            throw;
                        }
                        break;
                    default:
                        throw;
                }
            }

            if (role == Role.owner)
            {
                try
                {
                    ReferenceCreate newOwner = new ReferenceCreate()
                    {
                        OdataId = Common.GetBaseURL(graphClient) + "/users/" + UserID
                    };
                    // A missing group or user gives 404 here and is handled the same way as in the
                    // member step.
                    await graphClient.Groups[GroupID].Owners.Ref.PostAsync(newOwner);
                }
                catch (ODataError groupOwnerError)
                {
                    switch (groupOwnerError.ResponseStatusCode)
                    {
                        case 404:
                            await GetGroupAsync(GroupID);
                            throw new UMSException(UMSExceptionCode.USERNAME_EXIST);
                        case 400:
                            if (groupOwnerError.IsError(ErrorCodes.AlreadyExists))
                            {
                                // The user is already an owner, so the call succeeds without a
                                // change.
                                return;
                            }
                            throw;
                        default:
                            throw;
                    }
                }
            }
        }


        /// <summary>
        /// This method will remove a member to a team
        /// </summary>
        public async Task RemovePersonFromTeamAsync(string GroupID, string UserID)
        {

            if (String.IsNullOrWhiteSpace(GroupID))
            {
                throw new ArgumentNullException("GroupID", "Cannot be null");
            }

            if (String.IsNullOrWhiteSpace(UserID))
            {
                throw new ArgumentNullException("UserID", "Cannot be null");
            }

            try
            {
                // A 404 whose message names the user is treated as already removed and returns
                // without error.
                await graphClient.Teams[GroupID].Members[UserID].DeleteAsync();
            }
            catch (ODataError membershipError)
            {
                if (membershipError.ResponseStatusCode == 404)
                {
                    // When the message names the group, GetTeamAsync turns a truly missing team
                    // into NOT_FOUND. If the team exists, the call just returns.
                    if (membershipError.Error.Message.Contains(GroupID, StringComparison.OrdinalIgnoreCase))
                    {
                        await GetTeamAsync(GroupID);
                        return;
                    }
                    else if (membershipError.Error.Message.Contains(UserID, StringComparison.OrdinalIgnoreCase))
                    {
                        return;
                    }
                }
                // Reached for any non-404 error, and for a 404 whose message names neither id.
                throw;
            }
        }

        /// <summary>
        /// This method will remove a member to a group
        /// </summary>
        public async Task RemovePersonFromGroupAsync(string GroupID, string UserID, Role role)
        {

            if (String.IsNullOrWhiteSpace(GroupID))
            {
                throw new ArgumentNullException("GroupID", "Cannot be null");
            }

            if (String.IsNullOrWhiteSpace(UserID))
            {
                throw new ArgumentNullException("UserID", "Cannot be null");
            }

            try
            {
                // Each role removes only its own link: Member deletes the membership reference and
                // owner deletes the ownership reference, so an owner removed this way stays a
                // member.
                switch (role)
                {
                    case Role.Member:
                        await graphClient.Groups[GroupID].Members[UserID].Ref.DeleteAsync();
                        break;
                    case Role.owner:
                        await graphClient.Groups[GroupID].Owners[UserID].Ref.DeleteAsync();
                        break;
                    default:
                        // Only reachable with a Role value outside the two named members, such as
                        // an integer cast to the enum.
                        throw new ArgumentException("Role not support by UMS. Role = " + role.ToString());
                }

            }
            catch (ODataError gmembershipError)
            {
                if (gmembershipError.ResponseStatusCode == 404)
                {
                    // A group-named 404 becomes NOT_FOUND if the group lookup fails, and otherwise
                    // is ignored. A user-named 404 means the link is already gone.
                    if (gmembershipError.Error.Message.Contains(GroupID, StringComparison.OrdinalIgnoreCase))
                    {
                        await GetGroupAsync(GroupID);
                        return;
                    }
                    else if (gmembershipError.Error.Message.Contains(UserID, StringComparison.OrdinalIgnoreCase))
                    {
                        return;
                    }
                }
                throw;
            }
        }

        /// <summary>
        /// This method will remove a member to a group
        /// </summary>
        public async Task RemovePersonFromGroupAsync(string GroupID, string UserID)
        {

            if (String.IsNullOrWhiteSpace(GroupID))
            {
                throw new ArgumentNullException("GroupID", "Cannot be null");
            }

            if (String.IsNullOrWhiteSpace(UserID))
            {
                throw new ArgumentNullException("UserID", "Cannot be null");
            }

            Microsoft.Graph.BatchRequestContentCollection batchRequestContent = new Microsoft.Graph.BatchRequestContentCollection(graphClient);
            // Only the URL of the delete request is built. It is wrapped in an HttpRequestMessage
            // so it can run as a batch step, and the returned step id is used to find its response
            // later.
            string Member = batchRequestContent.AddBatchRequestStep(new HttpRequestMessage(HttpMethod.Delete, graphClient.Groups[GroupID].Members[UserID].Ref.ToDeleteRequestInformation().URI.AbsoluteUri));
            string Owner = batchRequestContent.AddBatchRequestStep(new HttpRequestMessage(HttpMethod.Delete, graphClient.Groups[GroupID].Owners[UserID].Ref.ToDeleteRequestInformation().URI.AbsoluteUri));

            // The batch is one HTTP call. Each step has its own status code, read from
            // returnedResponse.
            var returnedResponse = await graphClient.Batch.PostAsync(batchRequestContent);

            // If either step returned a 2xx status, the method ends here and treats the call as a
            // success. For example, member 204 with owner 404 returns quietly.
            if ((await returnedResponse.GetResponsesStatusCodesAsync()).Any(x => (int)x.Value >= 200 && (int)x.Value <= 299) == false)
            {
                // Both response bodies are read only when neither step succeeded, so that failure
                // text is available for the exception.
                var MemberResponse = await returnedResponse.GetResponseByIdAsync(Member);
                string MemberResponseStr = await MemberResponse.Content.ReadAsStringAsync();

                var OwnerResponse = await returnedResponse.GetResponseByIdAsync(Owner);
                string TeamResponseStr = await OwnerResponse.Content.ReadAsStringAsync();

                // Pairs each step's body text with its response message, so status and text can be
                // checked together below.
                var requests = new Dictionary<string, KeyValuePair<string, HttpResponseMessage>>()
                    {
                        { "Member", new KeyValuePair<string, HttpResponseMessage>(MemberResponseStr, MemberResponse) },
                        { "Owner", new KeyValuePair<string, HttpResponseMessage>(TeamResponseStr, OwnerResponse) }
                    };

                foreach (var entry in requests)
                {
                    // A 404 on either step triggers one group lookup, which lets a missing group
                    // surface from GetGroupAsync. The break keeps it to a single lookup.
                    if (entry.Value.Value.StatusCode == System.Net.HttpStatusCode.NotFound)
                    {
                        await GetGroupAsync(GroupID);
                        break;
                    }
                }

                // Collects the body text of steps that failed with something other than 404.
                // Distinct drops a repeated body. Member 404 with owner 404 gives an empty list.
                var errors = requests.Where(x => x.Value.Value.StatusCode != System.Net.HttpStatusCode.NotFound && ((int)x.Value.Value.StatusCode < 200 || (int)x.Value.Value.StatusCode > 299)).Select(x => x.Value.Key).Distinct().ToList();
                // Only 404s remained and the group lookup did not throw, so the user is taken to
                // have no links left.
                if (errors.Count == 0) return;

                // Example: member 403 with owner 404 throws with just the member body. Several
                // bodies are joined with newlines.
                throw new HttpRequestException(string.Join(Environment.NewLine, errors));
            }

        }
    }
}
