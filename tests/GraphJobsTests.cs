// Tests of the 004_Graph jobs as a caller runs them: a GraphClient from ConnectionSettings whose BaseUrl points
// at the Graph stand-in (stubs/Graph), hosted in-process on a free port of 127.0.0.1 with pages of 20 items.
// Data is made through the library's own create calls; schools and extra calendars, which the library only
// reads, are made through the GraphServiceClient as an administrator would.
// Not run here: Users.UpdateMailBoxSettingTimeZoneAsync/LanguageAsync (their MSAL token needs an HTTPS authority).
using Graph.API;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.Graph.Models.ODataErrors;
using Microsoft.Graph.Users.Item.SendMail;
using UMS;
using UMS.Common.Office_365;
using Xunit;

namespace EnterpriseApplications.Tests
{
    /// <summary>
    /// Starts one GraphStandIn.Server per test class on a port the system picks (port 0), with
    /// lists paged 20 items at a time. Dispose stops the server after the class's last test.
    /// </summary>
    public sealed class GraphStandInFixture : IDisposable
    {
        public GraphStandIn.Server Server { get; } = GraphStandIn.Server.Start(0, new GraphStandIn.Options { PageSize = 20 });
        public ConnectionSettings Settings { get; }
        public GraphServiceClient Client { get; }

        public GraphStandInFixture()
        {
            // BaseUrl sends every request made through these settings to the local server.
            Settings = new ConnectionSettings { ClientId = "app", TenantId = "tenant", ClientSecret = "secret", BaseUrl = Server.BaseUrl };
            // The tests and the library wrappers use the GraphServiceClient that GraphClient
            // builds, so they share its configuration.
            Client = new GraphClient(Settings).graphClient;
        }

        public void Dispose() => Server.Dispose();
    }

    public class GraphJobsTests : IClassFixture<GraphStandInFixture>
    {
        /// <summary>
        /// This is the Id of the single-value extended property put on every test event. The event
        /// reads later check it comes back with the subject as its value.
        /// </summary>
        private const string Umsproperty = "String {01638372-5F96-43b2-A403-B504ED14A921} Name UMS";
        private readonly GraphStandInFixture fixture;
        private readonly GraphServiceClient client;
        private readonly Users users;

        public GraphJobsTests(GraphStandInFixture fixture)
        {
            this.fixture = fixture;
            client = fixture.Client;
            // All wrappers share one client and one server, so users and groups made by one test
            // stay visible to the others.
            users = new Users(client);
        }

        /// <summary>
        /// Appends the first 8 hex digits of a new GUID, for example "pupil" plus 8 characters, so
        /// names never clash on the shared server.
        /// </summary>
        private static string Unique(string name) => name + Guid.NewGuid().ToString("N")[..8];

        /// <summary>
        /// The unique alias serves as display name, mail nickname and the local part of both
        /// principal name and mail.
        /// </summary>
        private async Task<User> NewUser(string name = "pupil")
        {
            string alias = Unique(name);
            return await users.CreateUserAsync(new User
            {
                AccountEnabled = true,
                DisplayName = alias,
                MailNickname = alias,
                UserPrincipalName = alias + "@school.example",
                Mail = alias + "@school.example",
                PasswordProfile = new PasswordProfile { Password = "first-Pa55" }
            });
        }

        /// <summary>
        /// Only the nickname is unique. Display names repeat, so lookups in these tests go by Id,
        /// mail or nickname.
        /// </summary>
        private async Task<Group> NewGroup(string name = "staff") =>
            await new Groups(client).CreateGroupAsync(new Group { DisplayName = name, MailNickname = Unique(name), MailEnabled = true, SecurityEnabled = true, GroupTypes = new List<string>() });

        [Fact]
        public async Task UsersAreFoundByIdUpnMailAndName()
        {
            var user = await NewUser();

            Assert.Equal(user.Id, (await users.GetUserAsync(upn: user.UserPrincipalName)).Id);
            // The mail is passed in upper case, so the mail lookup ignores case.
            Assert.Equal(user.Id, (await users.GetUserAsync(mail: user.Mail.ToUpperInvariant())).Id);
            Assert.Equal(user.Id, (await users.GetUserAsyncByDisplayName(user.DisplayName)).Id);
            Assert.True(await users.IsUserEnabledAsync(id: user.Id));
            Assert.True(await users.DoesUserExistAsync(upn: user.UserPrincipalName));
            // An unknown principal name or a random Id gives false rather than an exception.
            Assert.False(await users.DoesUserExistAsync(upn: "nobody@school.example"));
            Assert.False(await users.DoesUserExistAsync(id: Guid.NewGuid().ToString()));
            Assert.Contains(await users.GetAllUsersAsync(new List<string> { "Id", "DisplayName" }), u => u.Id == user.Id && u.DisplayName == user.DisplayName);
            // The organization's verified domain list includes the domain that NewUser builds its
            // addresses from.
            Assert.Contains(await new CommonGraphFunctions { graphClient = client }.GetOrganizations(), o => o.VerifiedDomains.Any(d => d.Name == "school.example"));
        }

        [Fact]
        public async Task UserLifecycleChangesWhatIsStored()
        {
            var user = await NewUser();

            // Only DisplayName is set in the update. The later read checks that the other stored
            // values were kept.
            await users.UpdateUserAsync(new User { Id = user.Id, DisplayName = "Renamed " + user.DisplayName });
            await users.DisableUserAsync(user.Id);
            Assert.False(await users.IsUserEnabledAsync(upn: user.UserPrincipalName));
            Assert.Contains(await users.GetAllDisabledUsersAsync(), u => u.Id == user.Id);
            await users.EnableUserAsync(user.Id);
            await users.UpdateHideFromAddressListAsync(user.Id, true);
            // The property list selects fields to return. Hiding from the address list (true)
            // reads back as ShowInAddressList false.
            var stored = await users.GetUserAsync(user.Id, properties: new List<string> { "DisplayName", "AccountEnabled", "ShowInAddressList" });
            Assert.Equal("Renamed " + user.DisplayName, stored.DisplayName);
            Assert.True(stored.AccountEnabled);
            Assert.False(stored.ShowInAddressList);

            // SetPasswordAsync needs no current password, while ChangePasswordAsync does.
            await users.SetPasswordAsync(user.Id, "second-Pa55");
            await users.ChangePasswordAsync(user.Id, "third-Pa55", "second-Pa55");
            // The old password no longer matches after the change. That ODataError comes through
            // as is, not wrapped in a UMSException.
            await Assert.ThrowsAsync<ODataError>(() => users.ChangePasswordAsync(user.Id, "fourth-Pa55", "second-Pa55"));

            // SetImmutableIdByUserPrincipalNameAsync stores the value as given.
            await users.SetImmutableIdByUserPrincipalNameAsync(user.UserPrincipalName, "anchor-1");
            Assert.Equal("anchor-1", (await users.GetUserAsync(user.Id)).OnPremisesImmutableId);
            // With ShouldBeBase64Encoded the stored value is Utils.Base64Encode of the argument,
            // and passing a domain leaves the principal name unchanged.
            await users.ChangeImmutableIdByObjectIDAsync(user.Id, "anchor-2", "school.example", ShouldBeBase64Encoded: true);
            stored = await users.GetUserAsync(user.Id);
            Assert.Equal(Utils.Base64Encode("anchor-2"), stored.OnPremisesImmutableId);
            Assert.Equal(user.UserPrincipalName, stored.UserPrincipalName);
            // The principal name given in other letter casing finds the same user.
            await users.SetImmutableIdByUserPrincipalNameAsync(user.UserPrincipalName.ToUpperInvariant(), "anchor-3", "");
            Assert.Equal("anchor-3", (await users.GetUserAsync(user.Id)).OnPremisesImmutableId);
            // The change by principal name also finds the user from the upper-cased name. Without
            // the encoding flag it stores the plain value and keeps the principal name.
            await users.ChangeImmutableIdByUserPrincipalNameAsync(user.UserPrincipalName.ToUpperInvariant(), "anchor-4", "school.example");
            stored = await users.GetUserAsync(user.Id);
            Assert.Equal(("anchor-4", user.UserPrincipalName), (stored.OnPremisesImmutableId, stored.UserPrincipalName));

            byte[] photo = { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3 };
            // The bytes read back from the photo content must equal the uploaded array exactly.
            await users.UploadPictureAsync(user.Id, photo);
            using var read = new MemoryStream();
            await (await client.Users[user.Id].Photo.Content.GetAsync()).CopyToAsync(read);
            Assert.Equal(photo, read.ToArray());
        }

        [Fact]
        public async Task DeletedUsersAndGroupsAreFoundAndRestored()
        {
            var user = await NewUser();
            var group = await NewGroup();
            var groups = new Groups(client);

            await users.DeleteUserAsync(user.Id);
            await groups.DeleteGroupAsync(group.Id);
            // A deleted user no longer counts as existing when looked up by Id.
            Assert.False(await users.DoesUserExistAsync(id: user.Id));
            // A deleted user can be found by principal name or Id, and a deleted group by mail or
            // nickname.
            Assert.Equal(user.Id, (await users.GetDeletedUserAsync(upn: user.UserPrincipalName)).Id);
            Assert.Equal(user.Id, (await users.GetDeletedUserAsync(id: user.Id)).Id);
            Assert.Contains(await users.GetAllDeletedUsersAsync(), u => u.Id == user.Id);
            Assert.Equal(group.Id, (await groups.GetDeletedGroupAsync(mail: group.Mail)).Id);
            Assert.Equal(group.Id, (await groups.GetDeletedGroupAsync(mailNickname: group.MailNickname)).Id);
            Assert.Contains(await groups.GetAllDeletedGroupsAsync(), g => g.Id == group.Id);

            // Restoring makes the normal lookups work again, and the deleted-user lookup then
            // fails with MissingEntity.
            await users.RestoreDeletedUserAsync(user.Id);
            await groups.RestoreDeletedGroupAsync(group.Id);
            Assert.Equal(user.Id, (await users.GetUserAsync(upn: user.UserPrincipalName)).Id);
            Assert.Equal(group.Id, (await groups.GetGroupAsync(mail: group.Mail)).Id);
            var missing = await Assert.ThrowsAsync<UMSException>(() => users.GetDeletedUserAsync(id: user.Id));
            Assert.Equal(UMSExceptionCode.MissingEntity, missing.ExceptionCode);
        }

        [Fact]
        public async Task GroupsAndMembershipFollowTheCalls()
        {
            var groups = new Groups(client);
            var teams = new TeamsAPI(client);
            var user = await NewUser();
            var group = await NewGroup();
            // Creating a group with a nickname already in use returns the existing group's Id
            // instead of a second group.
            var again = await groups.CreateGroupAsync(new Group { DisplayName = "again", MailNickname = group.MailNickname, MailEnabled = true, SecurityEnabled = true });
            Assert.Equal(group.Id, again.Id);
            Assert.Contains(await groups.GetGroupsAsync(), g => g.Id == group.Id);
            await groups.UpdateGroupAsync(new Group { Id = group.Id, Description = "teachers of year 7" });
            Assert.Equal("teachers of year 7", (await groups.GetGroupAsync(mailNickname: group.MailNickname)).Description);

            // Adding the same member twice does not throw, and it still leaves exactly one
            // membership.
            await groups.AddMemberToGroupAsync(group.Id, user.Id);
            await groups.AddMemberToGroupAsync(group.Id, user.Id);
            Assert.Equal(new[] { group.Id }, (await users.GetMemberOfGroups(user.Id)).Select(g => g.Id));
            await groups.RemoveMemberFromGroupAsync(group.Id, user.Id);
            Assert.Empty(await users.GetMemberOfGroups(user.Id));
            // An unknown user Id is reported as UserNotFound.
            var missing = await Assert.ThrowsAsync<UMSException>(() => groups.AddMemberToGroupAsync(group.Id, Guid.NewGuid().ToString()));
            Assert.Equal(UMSExceptionCode.UserNotFound, missing.ExceptionCode);

            // Adding through TeamsAPI as owner also gives the user a group membership. Removing
            // without a role ends it, and a later owner-role removal for the same pair completes
            // without error.
            await teams.AddPersonToGroupAsync(group.Id, user.Id, TeamsAPI.Role.owner);
            Assert.Single(await users.GetMemberOfGroups(user.Id));
            await teams.RemovePersonFromGroupAsync(group.Id, user.Id);
            Assert.Empty(await users.GetMemberOfGroups(user.Id));
            await teams.RemovePersonFromGroupAsync(group.Id, user.Id, TeamsAPI.Role.owner);
        }

        [Fact]
        public async Task TeamsAreMadeArchivedAndManned()
        {
            var teams = new TeamsAPI(client);
            var owner = await NewUser("teacher");
            var member = await NewUser();
            var group = await teams.CreateGroupAsync(TeamTypes.Standard, new Group { DisplayName = "Chess club", MailNickname = Unique("chess"), MailEnabled = true, SecurityEnabled = false });
            var ownerless = await teams.CreateGroupAsync(TeamTypes.Standard, new Group { DisplayName = "Nobody's", MailNickname = Unique("none"), MailEnabled = true, SecurityEnabled = false });

            // Before a team is added, the group has none, which is reported as
            // NoTeamAddedToThisGroupClass.
            var noTeam = await Assert.ThrowsAsync<UMSException>(() => teams.GetTeamOnGroupAsync(group.Id));
            Assert.Equal(UMSExceptionCode.NoTeamAddedToThisGroupClass, noTeam.ExceptionCode);
            // The owner has to be added before AddTeamToGroupAsync. The group that never got an
            // owner fails with TeamOwnerNotFoundForGroup.
            await teams.AddPersonToTeamAsync(group.Id, owner.Id, false, TeamsAPI.Role.owner);
            await teams.AddTeamToGroupAsync(TeamTypes.Standard, group.Id);
            var noOwner = await Assert.ThrowsAsync<UMSException>(() => teams.AddTeamToGroupAsync(TeamTypes.Standard, ownerless.Id));
            Assert.Equal(UMSExceptionCode.TeamOwnerNotFoundForGroup, noOwner.ExceptionCode);
            // The team takes the group's display name.
            Assert.Equal("Chess club", (await teams.GetTeamAsync(group.Id)).DisplayName);
            Assert.Equal(group.Id, (await teams.GetTeamOnGroupAsync(group.Id)).Id);
            Assert.Contains(await teams.GetTeamsAsync(), g => g.Id == group.Id);
            // GetTeamsAsync lists only groups that have a team, so the ownerless group is missing.
            Assert.DoesNotContain(await teams.GetTeamsAsync(), g => g.Id == ownerless.Id);

            // The description set here must survive archiving and unarchiving.
            await teams.UpdateTeamAsync(new Team { Id = group.Id, Description = "Thursdays" });
            await teams.ArchiveTeamAsync(group.Id, true);
            Assert.True((await teams.GetTeamAsync(group.Id)).IsArchived);
            await teams.UnArchiveTeamAsync(group.Id);
            var team = await teams.GetTeamAsync(group.Id);
            Assert.False(team.IsArchived);
            Assert.Equal("Thursdays", team.Description);

            await teams.AddPersonToTeamAsync(group.Id, member.Id, true, TeamsAPI.Role.Member);
            // A person added as member shows up as exactly one group membership, and removing them
            // from the team removes it.
            Assert.Single(await users.GetMemberOfGroups(member.Id));
            await teams.RemovePersonFromTeamAsync(group.Id, member.Id);
            Assert.Empty(await users.GetMemberOfGroups(member.Id));
            // A random group Id is reported as NOT_FOUND, an enum member separate from the
            // NotFound used for apps and calendars.
            var gone = await Assert.ThrowsAsync<UMSException>(() => teams.ArchiveTeamAsync(Guid.NewGuid().ToString()));
            Assert.Equal(UMSExceptionCode.NOT_FOUND, gone.ExceptionCode);
        }

        [Fact]
        public async Task TeamAppsAndTabsAreInstalledOnceAndRemoved()
        {
            var teams = new TeamsAPI(client);
            var owner = await NewUser("teacher");
            var group = await teams.CreateGroupAsync(TeamTypes.EducationStaff, new Group { DisplayName = "Staff room", MailNickname = Unique("staff"), MailEnabled = true, SecurityEnabled = false });
            await teams.AddPersonToTeamAsync(group.Id, owner.Id, false, TeamsAPI.Role.owner);
            await teams.AddTeamToGroupAsync(TeamTypes.EducationStaff, group.Id);
            // TeamsApps is given the fixture's settings, whose BaseUrl targets the local server,
            // together with the beta endpoint.
            var apps = new TeamsApps(client, useBetaEndpoint: true, connectionSettings: fixture.Settings);
            string appId = Guid.NewGuid().ToString();

            // Installing the same app twice leaves a single installation, whose TeamsAppId is the
            // app Id.
            await apps.AddAppToTeamAsync(group.Id, appId);
            await apps.AddAppToTeamAsync(group.Id, appId);
            var installed = (await client.Teams[group.Id].InstalledApps.GetAsync()).Value;
            Assert.Equal(appId, Assert.Single(installed).TeamsAppDefinition.TeamsAppId);

            // The template shows the substitutions: "${AppId}-${TeamId}" becomes app Id, hyphen
            // and group Id, and "$enc{ChannelId}" becomes the URL-encoded id of the primary
            // channel.
            const string template = "{\"DisplayName\":\"Timetable\",\"Configuration\":{\"EntityId\":\"${AppId}-${TeamId}\",\"ContentUrl\":\"https://timetable.example/?c=$enc{ChannelId}\"}}";
            string tabId = await apps.AddAppTabToTeamAsync(group.Id, appId, template);
            // Adding the tab again returns the existing tab's Id, even when the template's
            // property names are lower case and it has no ContentUrl. The channel then holds a
            // single tab.
            Assert.Equal(tabId, await apps.AddAppTabToTeamAsync(group.Id, appId, template));
            Assert.Equal(tabId, await apps.AddAppTabToTeamAsync(group.Id, appId, "{\"displayName\":\"Timetable\",\"configuration\":{\"entityId\":\"${AppId}-${TeamId}\"}}"));
            var channel = await client.Teams[group.Id].PrimaryChannel.GetAsync();
            var tab = Assert.Single((await client.Teams[group.Id].Channels[channel.Id].Tabs.GetAsync()).Value);
            Assert.Equal(appId + "-" + group.Id, tab.Configuration.EntityId);
            Assert.EndsWith(System.Web.HttpUtility.UrlEncode(channel.Id), tab.Configuration.ContentUrl);

            await apps.DeleteTeamAppTab(group.Id, tabId);
            // DeleteTeamApp takes the installation Id from InstalledApps, not the app Id. Removing
            // it a second time fails with NotFound.
            await apps.DeleteTeamApp(group.Id, installed[0].Id);
            Assert.Empty((await client.Teams[group.Id].Channels[channel.Id].Tabs.GetAsync()).Value);
            Assert.Empty((await client.Teams[group.Id].InstalledApps.GetAsync()).Value);
            var missing = await Assert.ThrowsAsync<UMSException>(() => apps.DeleteTeamApp(group.Id, installed[0].Id));
            Assert.Equal(UMSExceptionCode.NotFound, missing.ExceptionCode);
        }

        [Fact]
        public async Task EducationClassesAndSchools()
        {
            var schools = new EducationSchools(client);
            // The library only reads schools, so this one is posted straight through the client.
            // The lookups work by ExternalId or Id, and an unknown ExternalId gives
            // SchoolNotFound.
            var school = await client.Education.Schools.PostAsync(new EducationSchool { DisplayName = "North School", ExternalId = Unique("school") });
            Assert.Equal("North School", (await schools.GetSchools(ExternalId: school.ExternalId)).DisplayName);
            Assert.Equal(school.ExternalId, (await schools.GetSchools(id: school.Id)).ExternalId);
            var noSchool = await Assert.ThrowsAsync<UMSException>(() => schools.GetSchools(ExternalId: "no-such-school"));
            Assert.Equal(UMSExceptionCode.SchoolNotFound, noSchool.ExceptionCode);

            var classes = new EducationClasses(client);
            var teacher = await NewUser("teacher");
            var pupil = await NewUser();
            string nickname = Unique("7a");
            // The ExternalId equals the nickname. A second create with the same nickname returns
            // the existing class's Id.
            var created = await classes.CreateEducationClassAsync(new EducationClass { DisplayName = "7A", MailNickname = nickname, ExternalId = nickname, Description = "Class 7A" });
            Assert.Equal(created.Id, (await classes.CreateEducationClassAsync(new EducationClass { DisplayName = "7A", MailNickname = nickname })).Id);
            Assert.Equal(created.Id, (await classes.GetEducationClassAsync(ExternalId: nickname)).Id);
            Assert.Contains(await classes.GetEducationClassesAsync(), c => c.Id == created.Id);
            await classes.UpdateEducationClassAsync(new EducationClass { Id = created.Id, DisplayName = "7A maths" });
            Assert.Equal("7A maths", (await classes.GetEducationClassAsync(mailNickname: nickname)).DisplayName);

            await classes.AddPersonToEducationClassAsync(created.Id, teacher.Id, false, EducationUserRole.Teacher);
            await classes.AddPersonToEducationClassAsync(created.Id, pupil.Id, false, EducationUserRole.Student);
            // Turning the class into a group class returns its team under the updated display
            // name, and doing it twice gives the same answer.
            Assert.Equal("7A maths", (await classes.AddEducationClassToGroupClassAsync(created.Id)).DisplayName);
            Assert.Equal("7A maths", (await classes.AddEducationClassToGroupClassAsync(created.Id)).DisplayName);
            await classes.ActivateEducationClassAsync(created.Id);
            var team = await classes.GetEducationClassOnGroupClassAsync(created.Id);
            // ToString of a stored boolean can give "False", hence the case-insensitive compare
            // after activation.
            Assert.Equal("false", team.AdditionalData["isMembershipLimitedToOwners"].ToString(), ignoreCase: true);
            // An unknown person Id is reported as PersonNotFound.
            var noPupil = await Assert.ThrowsAsync<UMSException>(() => classes.AddPersonToEducationClassAsync(created.Id, Guid.NewGuid().ToString(), true, EducationUserRole.Student));
            Assert.Equal(UMSExceptionCode.PersonNotFound, noPupil.ExceptionCode);

            // Removing with the default role takes the pupil out of every group. The teacher is
            // removed under the Teacher role.
            await classes.RemovePersonFromEducationClassAsync(created.Id, pupil.Id);
            Assert.Empty(await users.GetMemberOfGroups(pupil.Id));
            await classes.RemovePersonFromEducationClassAsync(created.Id, teacher.Id, EducationUserRole.Teacher);
            await classes.DeleteEducationClassAsync(created.Id);
            // Once the class is deleted, a read by Id fails with SchoolClassNotFound.
            var gone = await Assert.ThrowsAsync<UMSException>(() => classes.GetEducationClassAsync(created.Id));
            Assert.Equal(UMSExceptionCode.SchoolClassNotFound, gone.ExceptionCode);
        }

        [Fact]
        public async Task CalendarsEventsCategoriesAndPermissions()
        {
            var calendar = new UserCalendar(client);
            var user = await NewUser("teacher");
            var colleague = await NewUser("teacher");
            // The extra calendar is made directly through the client. GetCalendars returns the
            // default calendar plus this one, sorted so that order does not matter.
            var lessons = await client.Users[user.Id].Calendars.PostAsync(new Calendar { Name = "Lessons" });
            Assert.Equal(new[] { "Calendar", "Lessons" }, (await calendar.GetCalendars(user.Id)).Select(c => c.Name).OrderBy(n => n));
            Assert.Equal("Lessons", (await calendar.GetCalendar(user.Id, lessons.Id)).Name);

            // Each lesson is a one-hour UTC event on the given day of the month. It carries the
            // subject in the extended property and a room in the "ums.lesson" open extension.
            Event Lesson(string subject, int day) => new Event
            {
                Subject = subject,
                Start = new DateTimeTimeZone { DateTime = $"2026-09-{day:00}T08:00:00", TimeZone = "UTC" },
                End = new DateTimeTimeZone { DateTime = $"2026-09-{day:00}T09:00:00", TimeZone = "UTC" },
                SingleValueExtendedProperties = new List<SingleValueLegacyExtendedProperty> { new() { Id = Umsproperty, Value = subject } },
                Extensions = new List<Extension> { new OpenTypeExtension { ExtensionName = "ums.lesson", AdditionalData = new Dictionary<string, object> { ["room"] = "B12" } } }
            };
            // Two events go into the default calendar (days 7 and 21), and Music goes into the
            // extra calendar (day 8).
            var maths = await calendar.CreateEvent(user.Id, Lesson("Maths", 7));
            await calendar.CreateEvent(user.Id, Lesson("History", 21));
            await calendar.CreateEvent(user.Id, lessons.Id, Lesson("Music", 8));

            // A null calendar Id means the default calendar. The 7th to 14th window holds only
            // Maths, since History is on the 21st and Music is in the other calendar.
            var week = await calendar.GetEvents(user.Id, null, new DateTime(2026, 9, 7), new DateTime(2026, 9, 14));
            Assert.Equal("Maths", Assert.Single(week).Subject);
            Assert.Equal("Maths", Assert.Single(week[0].SingleValueExtendedProperties).Value);
            Assert.Equal("Music", Assert.Single(await calendar.GetEvents(user.Id, lessons.Id, new DateTime(2026, 9, 1), new DateTime(2026, 9, 30))).Subject);
            await calendar.CreateEvent(user.Id, lessons.Id, Lesson("Art", 22));
            // Art matches the filter but falls outside the 1st to 14th window, so the filter and
            // the date window both apply and only Music is left.
            var filtered = await calendar.GetEvents(user.Id, lessons.Id, new DateTime(2026, 9, 1), new DateTime(2026, 9, 14), queryOptions: [new("Filter", "subject eq 'Art' or subject eq 'Music'")]);
            Assert.Equal("Music", Assert.Single(filtered).Subject);
            Assert.Equal("Maths", Assert.Single((await calendar.GetEvent(user.Id, maths.Id)).SingleValueExtendedProperties).Value);
            // The open extension is read back by name, with its data intact.
            var extension = await calendar.GetEventExtension(user.Id, maths.Id, "ums.lesson");
            Assert.Equal("B12", extension.AdditionalData["room"].ToString());

            await calendar.UpdateEvent(user.Id, new Event { Id = maths.Id, Subject = "Maths 7A" });
            Assert.Equal("Maths 7A", (await calendar.GetEvent(user.Id, maths.Id)).Subject);
            await calendar.DeleteEvent(user.Id, maths.Id);
            // Reading a deleted event fails with ServerError. Deleting it again completes without
            // an exception.
            var deleted = await Assert.ThrowsAsync<UMSException>(() => calendar.GetEvent(user.Id, maths.Id));
            Assert.Equal(UMSExceptionCode.ServerError, deleted.ExceptionCode);
            await calendar.DeleteEvent(user.Id, maths.Id);

            await calendar.CreateCategory(user.Id, new OutlookCategory { DisplayName = "Exams", Color = CategoryColor.Preset0 });
            // Category names compare without case, so the lower-case duplicate gives AlreadyExists
            // and only the first category stays.
            var twice = await Assert.ThrowsAsync<UMSException>(() => calendar.CreateCategory(user.Id, new OutlookCategory { DisplayName = "exams" }));
            Assert.Equal(UMSExceptionCode.AlreadyExists, twice.ExceptionCode);
            Assert.Equal("Exams", Assert.Single(await calendar.GetMasterCategories(user.Id)).DisplayName);

            // Builds a fresh read permission for the colleague's mail on each call.
            CalendarPermission Share() => new CalendarPermission { EmailAddress = new EmailAddress { Address = colleague.Mail }, Role = CalendarRoleType.Read };
            // Sharing either the default calendar or a named one returns a permission with an Id.
            Assert.NotNull((await calendar.SetPermission(user.Id, Share())).Id);
            Assert.NotNull((await calendar.SetPermission(user.Id, lessons.Id, Share())).Id);
            var unsecured = await new Groups(client).CreateGroupAsync(new Group { DisplayName = "club", MailNickname = Unique("club"), MailEnabled = true, SecurityEnabled = false });
            // A group with SecurityEnabled false cannot be granted access. xUnit's ThrowsAsync
            // matches the exact type, so the library throws a plain Exception here.
            await Assert.ThrowsAsync<Exception>(() => calendar.SetPermission(user.Id, new CalendarPermission { EmailAddress = new EmailAddress { Address = unsecured.Mail }, Role = CalendarRoleType.Read }));
        }

        [Fact]
        public async Task MailReachesTheRecipientsMailbox()
        {
            var sender = await NewUser("office");
            var recipient = await NewUser();
            var message = new SendMailPostRequestBody
            {
                Message = new Message
                {
                    Subject = "Parents' evening",
                    Body = new ItemBody { ContentType = BodyType.Text, Content = "Thursday at 18:00" },
                    ToRecipients = new List<Recipient> { new() { EmailAddress = new EmailAddress { Address = recipient.Mail } } }
                },
                SaveToSentItems = false
            };

            // The recipient is new, so their mailbox holds exactly this one message, with From set
            // to the sender's mail. An unknown sender Id fails with MissingEntity.
            await users.SendMail(sender.Id, message);
            var inbox = (await client.Users[recipient.Id].Messages.GetAsync()).Value;
            Assert.Equal("Parents' evening", Assert.Single(inbox).Subject);
            Assert.Equal(sender.Mail, inbox[0].From.EmailAddress.Address);
            var missing = await Assert.ThrowsAsync<UMSException>(() => users.SendMail(Guid.NewGuid().ToString(), message));
            Assert.Equal(UMSExceptionCode.MissingEntity, missing.ExceptionCode);
        }

        [Fact]
        public async Task ListsLongerThanAPageAreFollowedToTheEnd()
        {
            var made = new List<string>();
            // The 25 users here are more than the page size of 20, so the list cannot fit on one
            // page.
            for (int i = 0; i < 25; i++) made.Add((await NewUser("many")).Id);

            // A raw client call returns only the first 20 items and a next link. GetAllUsersAsync
            // follows the links, so all 25 appear, each once.
            var firstPage = await client.Users.GetAsync();
            Assert.Equal(20, firstPage.Value.Count);
            Assert.NotNull(firstPage.OdataNextLink);
            var all = await users.GetAllUsersAsync();
            // Users from other tests are also listed, so the check is a subset rather than an
            // equal set.
            Assert.Subset(all.Select(u => u.Id).ToHashSet(), made.ToHashSet());
            Assert.Equal(all.Count, all.Select(u => u.Id).Distinct().Count());
        }

        [Fact]
        public async Task AMissingUserBecomesTheLibrarysErrorCode()
        {
            // The same missing Id maps to different codes by call: UserNull for GetUserAsync by Id
            // or principal name, MissingEntity for EnableUserAsync, and NotFound for GetCalendars.
            string nobody = Guid.NewGuid().ToString();

            Assert.Equal(UMSExceptionCode.UserNull, (await Assert.ThrowsAsync<UMSException>(() => users.GetUserAsync(id: nobody))).ExceptionCode);
            Assert.Equal(UMSExceptionCode.UserNull, (await Assert.ThrowsAsync<UMSException>(() => users.GetUserAsync(upn: "nobody@school.example"))).ExceptionCode);
            Assert.Equal(UMSExceptionCode.MissingEntity, (await Assert.ThrowsAsync<UMSException>(() => users.EnableUserAsync(nobody))).ExceptionCode);
            Assert.Equal(UMSExceptionCode.NotFound, (await Assert.ThrowsAsync<UMSException>(() => new UserCalendar(client).GetCalendars(nobody))).ExceptionCode);
        }
    }
}
