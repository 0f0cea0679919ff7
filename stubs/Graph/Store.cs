// Part of the Microsoft Graph stand-in: the in-memory tenant. Users, groups with their members and owners,
// deleted items, teams (members, installed apps, channel tabs), education classes and schools, calendars,
// events, categories, calendar permissions, mail and photos live here; each answer is computed from what was
// stored, with Graph's status codes and error codes for what is missing. Only the calls the Graph.API library
// makes are routed, plus the few creates a caller needs to set up data the library only reads (schools,
// extra calendars) and reads to check what the library wrote (messages, photo).
// Stand-in simplifications: a team member's id is the user's id; any app id can be installed in a team.
using System.Globalization;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace GraphStandIn
{
    public sealed class Store
    {
        public static readonly JsonNodeOptions Nodes = new() { PropertyNameCaseInsensitive = true };
        private static readonly StringComparer CI = StringComparer.OrdinalIgnoreCase;
        private const string UserType = "#microsoft.graph.user", GroupType = "#microsoft.graph.group";

        private readonly Options options;
        private readonly List<JsonObject> organization = new();
        private readonly Dictionary<string, JsonObject> users = new(CI), groups = new(CI), classes = new(CI), schools = new(CI), teams = new(CI), deleted = new(CI), mailboxSettings = new(CI);
        /// <summary>Ids of directory objects linked to another: "{group}/members", "{group}/owners".</summary>
        private readonly Dictionary<string, List<string>> refs = new(CI);
        /// <summary>Objects owned by another: "{user}/calendars", "{calendar}/events", "{team}/installedApps", ...</summary>
        private readonly Dictionary<string, List<JsonObject>> kids = new(CI);
        private readonly Dictionary<string, string> passwords = new(CI);
        private readonly Dictionary<string, byte[]> photos = new(CI);
        private readonly List<(string Method, string[] Pattern, Func<Request, string[], Reply> Handle)> routes = new();

        public Store(Options options)
        {
            this.options = options;
            organization.Add(new JsonObject(Nodes)
            {
                ["id"] = NewId(),
                ["displayName"] = options.Domain,
                ["verifiedDomains"] = new JsonArray(new JsonObject { ["name"] = options.Domain, ["isDefault"] = true })
            });
            Route("GET", "organization", (r, a) => List(r, organization));

            // Users
            Route("GET", "users", (r, a) => List(r, users.Values));
            Route("POST", "users", (r, a) => Reply.Json(201, Shape(CreateUser(r.Json()), r)));
            Route("GET", "users/*", (r, a) => Reply.Json(200, Shape(User(a[0]), r)));
            Route("PATCH", "users/*", (r, a) => { UpdateUser(User(a[0]), r.Json()); return Reply.Empty(); });
            Route("DELETE", "users/*", (r, a) =>
            {
                var user = User(a[0]);
                users.Remove(Id(user));
                user["userPrincipalName"] = Id(user).Replace("-", "") + (string)user["userPrincipalName"];
                // Deleted users and groups stay in the deleted list until they are restored,
                // whereas Graph purges deleted items after 30 days.
                Delete(user, UserType);
                return Reply.Empty();
            });
            Route("POST", "users/*/getMemberGroups", (r, a) =>
            {
                string id = Id(User(a[0]));
                bool securityOnly = (bool?)r.Json()["securityEnabledOnly"] ?? false;
                var ids = groups.Values.Where(g => Refs(Id(g) + "/members").Contains(id, CI) && (!securityOnly || (bool?)g["securityEnabled"] == true));
                return Reply.Json(200, new JsonObject { ["value"] = new JsonArray(ids.Select(g => (JsonNode)Id(g)).ToArray()) });
            });
            Route("POST", "users/*/changePassword", (r, a) =>
            {
                string id = Id(User(a[0]));
                var body = r.Json();
                if (passwords.GetValueOrDefault(id) != (string)body["currentPassword"])
                    throw new GraphError(400, "Request_BadRequest", "The current password is not correct.");
                passwords[id] = (string)body["newPassword"];
                return Reply.Empty();
            });
            Route("PUT", "users/*/photo/$value", (r, a) =>
            {
                string id = Id(User(a[0]));
                if (r.Body.Length == 0) throw new GraphError(400, "BadRequest", "The photo is empty.");
                photos[id] = r.Body;
                return Reply.Empty();
            });
            Route("GET", "users/*/photo/$value", (r, a) => photos.TryGetValue(Id(User(a[0])), out var bytes)
                ? new Reply { Bytes = bytes } : throw new GraphError(404, "ImageNotFound", "The photo wasn't found."));
            Route("PATCH", "users/*/mailboxSettings", (r, a) =>
            {
                string id = Id(Mailbox(a[0]));
                var settings = mailboxSettings.GetValueOrDefault(id) ?? (mailboxSettings[id] = new JsonObject(Nodes)
                {
                    ["timeZone"] = "UTC",
                    ["language"] = new JsonObject { ["locale"] = "en-US" },
                    ["dateFormat"] = "M/d/yyyy",
                    ["timeFormat"] = "h:mm tt"
                });
                Merge(settings, r.Json());
                return Reply.Json(200, settings.DeepClone());
            });
            Route("POST", "users/*/sendMail", (r, a) => SendMail(Mailbox(a[0]), r.Json()));
            Route("GET", "users/*/messages", (r, a) => List(r, Kids(Id(Mailbox(a[0])) + "/messages")));

            // Groups and their members
            Route("GET", "groups", (r, a) => List(r, groups.Values));
            Route("POST", "groups", (r, a) => Reply.Json(201, Shape(CreateGroup(r.Json(), NewId()), r)));
            Route("GET", "groups/*", (r, a) => Reply.Json(200, Shape(Group(a[0]), r)));
            Route("PATCH", "groups/*", (r, a) =>
            {
                var group = Group(a[0]);
                var patch = r.Json();
                Unique(groups.Values.Where(g => g != group), patch, "mailNickname");
                Merge(group, patch);
                return Reply.Empty();
            });
            Route("DELETE", "groups/*", (r, a) => { DeleteGroup(Group(a[0])); return Reply.Empty(); });
            Route("POST", "groups/*/members/$ref", (r, a) => AddRef(Group(a[0]), "members", r));
            Route("POST", "groups/*/owners/$ref", (r, a) => AddRef(Group(a[0]), "owners", r));
            Route("DELETE", "groups/*/members/*/$ref", (r, a) => RemoveRef(Group(a[0]), "members", a[1]));
            Route("DELETE", "groups/*/owners/*/$ref", (r, a) => RemoveRef(Group(a[0]), "owners", a[1]));
            Route("GET", "groups/*/team", (r, a) => Reply.Json(200, Shape(Team(Id(Group(a[0]))), r)));
            Route("PUT", "groups/*/team", (r, a) => Reply.Json(201, Shape(CreateTeam(Group(a[0]), r.Json(), null), r)));

            // Deleted items
            Route("GET", "directory/deletedItems/graph.user", (r, a) => List(r, deleted.Values.Where(d => Is(d["@odata.type"], UserType))));
            Route("GET", "directory/deletedItems/graph.group", (r, a) => List(r, deleted.Values.Where(d => Is(d["@odata.type"], GroupType))));
            Route("POST", "directory/deletedItems/*/restore", (r, a) => Reply.Json(200, Shape(Restore(a[0]), r)));

            // Teams
            Route("POST", "teams", (r, a) =>
            {
                var body = r.Json();
                string template = Between((string)body["template@odata.bind"], "teamsTemplates('", "')")
                    ?? throw new GraphError(400, "BadRequest", "A team template must be bound.");
                string groupId = Between((string)body["group@odata.bind"], "groups('", "')")
                    ?? throw new GraphError(400, "BadRequest", "A group must be bound.");
                var team = CreateTeam(Group(groupId), body, template);
                // The team is complete before the 202 goes out, and no route answers the operation
                // named in Location, whereas Graph provisions the team in the background and lets
                // the client poll that operation.
                var reply = Reply.Empty(202);
                reply.Headers["Location"] = $"/teams('{Id(team)}')/operations('{NewId()}')";
                reply.Headers["Content-Location"] = $"/teams('{Id(team)}')";
                return reply;
            });
            Route("GET", "teams/*", (r, a) => Reply.Json(200, Shape(Team(a[0]), r)));
            Route("PATCH", "teams/*", (r, a) => { Merge(Team(a[0]), r.Json()); return Reply.Empty(); });
            // The archive flag changes at once here, while in Graph archiving is a long-running
            // operation behind the 202.
            Route("POST", "teams/*/archive", (r, a) => { Team(a[0])["isArchived"] = true; return Reply.Empty(202); });
            Route("POST", "teams/*/unarchive", (r, a) => { Team(a[0])["isArchived"] = false; return Reply.Empty(202); });
            Route("POST", "teams/*/members", (r, a) =>
            {
                string id = Id(Team(a[0]));
                var body = r.Json();
                string userId = Between((string)body["user@odata.bind"], "users('", "')") ?? "";
                var user = FindUser(userId) ?? throw new GraphError(404, "NotFound", $"User '{userId}' was not found.");
                if (!Refs(id + "/members").Contains(Id(user), CI)) Refs(id + "/members").Add(Id(user));
                bool owner = body["roles"] is JsonArray roles && roles.Any(x => Is(x, "owner"));
                if (owner && !Refs(id + "/owners").Contains(Id(user), CI)) Refs(id + "/owners").Add(Id(user));
                return Reply.Json(201, new JsonObject
                {
                    ["@odata.type"] = "#microsoft.graph.aadUserConversationMember",
                    ["id"] = Id(user),
                    ["userId"] = Id(user),
                    ["displayName"] = (string)user["displayName"],
                    ["roles"] = Refs(id + "/owners").Contains(Id(user), CI) ? new JsonArray("owner") : new JsonArray()
                });
            });
            Route("DELETE", "teams/*/members/*", (r, a) =>
            {
                string id = Id(Team(a[0]));
                int removed = Refs(id + "/members").RemoveAll(x => CI.Equals(x, a[1])) + Refs(id + "/owners").RemoveAll(x => CI.Equals(x, a[1]));
                return removed > 0 ? Reply.Empty() : throw new GraphError(404, "NotFound", $"Member '{a[1]}' was not found.");
            });
            Route("GET", "teams/*/installedApps", (r, a) => List(r, Kids(Id(Team(a[0])) + "/installedApps")));
            Route("POST", "teams/*/installedApps", (r, a) =>
            {
                var apps = Kids(Id(Team(a[0])) + "/installedApps");
                string bind = (string)r.Json()["teamsApp@odata.bind"] ?? throw new GraphError(400, "BadRequest", "A teams app must be bound.");
                string appId = bind.TrimEnd('/').Split('/').Last();
                if (apps.Any(x => Is(x["teamsAppDefinition"]?["teamsAppId"], appId)))
                    throw new GraphError(409, "Conflict", "The app is already installed in this team.");
                var install = new JsonObject(Nodes) { ["id"] = NewId(), ["teamsAppDefinition"] = new JsonObject(Nodes) { ["id"] = NewId(), ["teamsAppId"] = appId } };
                apps.Add(install);
                return Reply.Json(201, Shape(install, r));
            });
            Route("DELETE", "teams/*/installedApps/*", (r, a) => Remove(Kids(Id(Team(a[0])) + "/installedApps"), a[1]));
            Route("GET", "teams/*/primaryChannel", (r, a) => Reply.Json(200, Shape(Kids(Id(Team(a[0])) + "/channels")[0], r)));
            Route("GET", "teams/*/channels/*/tabs", (r, a) => List(r, Kids(Channel(a[0], a[1]) + "/tabs")));
            Route("POST", "teams/*/channels/*/tabs", (r, a) =>
            {
                var tab = Require(r.Json(), "displayName");
                tab["id"] = NewId();
                Kids(Channel(a[0], a[1]) + "/tabs").Add(tab);
                return Reply.Json(201, Shape(tab, r));
            });
            Route("DELETE", "teams/*/channels/*/tabs/*", (r, a) => Remove(Kids(Channel(a[0], a[1]) + "/tabs"), a[2]));

            // Education: a class is a group with the same id; its teachers are the group's owners
            Route("GET", "education/classes", (r, a) => List(r, classes.Values));
            Route("POST", "education/classes", (r, a) =>
            {
                var schoolClass = Require(r.Json(), "displayName", "mailNickname");
                string id = NewId();
                CreateGroup(new JsonObject(Nodes)
                {
                    ["displayName"] = (string)schoolClass["displayName"],
                    ["mailNickname"] = (string)schoolClass["mailNickname"],
                    ["description"] = (string)schoolClass["description"],
                    ["mailEnabled"] = true,
                    ["securityEnabled"] = false,
                    ["groupTypes"] = new JsonArray("Unified"),
                    ["creationOptions"] = new JsonArray("classAssignments")
                }, id);
                schoolClass["id"] = id;
                classes[id] = schoolClass;
                return Reply.Json(201, Shape(schoolClass, r));
            });
            Route("GET", "education/classes/*", (r, a) => Reply.Json(200, Shape(Class(a[0]), r)));
            Route("PATCH", "education/classes/*", (r, a) =>
            {
                var schoolClass = Class(a[0]);
                var patch = r.Json();
                Merge(schoolClass, patch);
                foreach (string key in new[] { "displayName", "description" })
                    if (patch.ContainsKey(key)) Group(Id(schoolClass))[key] = patch[key]?.DeepClone();
                return Reply.Empty();
            });
            Route("DELETE", "education/classes/*", (r, a) =>
            {
                var schoolClass = Class(a[0]);
                classes.Remove(Id(schoolClass));
                if (groups.TryGetValue(Id(schoolClass), out var group)) DeleteGroup(group);
                return Reply.Empty();
            });
            Route("POST", "education/classes/*/members/$ref", (r, a) => AddRef(Group(Id(Class(a[0]))), "members", r));
            Route("POST", "education/classes/*/teachers/$ref", (r, a) => AddRef(Group(Id(Class(a[0]))), "owners", r));
            Route("DELETE", "education/classes/*/members/*/$ref", (r, a) => RemoveRef(Group(Id(Class(a[0]))), "members", a[1]));
            Route("DELETE", "education/classes/*/teachers/*/$ref", (r, a) => RemoveRef(Group(Id(Class(a[0]))), "owners", a[1]));
            Route("GET", "education/schools", (r, a) => List(r, schools.Values));
            Route("POST", "education/schools", (r, a) =>
            {
                var school = Require(r.Json(), "displayName");
                school["id"] = NewId();
                schools[Id(school)] = school;
                return Reply.Json(201, Shape(school, r));
            });
            Route("GET", "education/schools/*", (r, a) => Reply.Json(200, Shape(schools.GetValueOrDefault(a[0]) ?? throw Missing(a[0]), r)));

            // Calendars, events, categories
            Route("GET", "users/*/calendars", (r, a) => List(r, Calendars(a[0])));
            Route("POST", "users/*/calendars", (r, a) =>
            {
                var calendar = Require(r.Json(), "name");
                if (Calendars(a[0]).Any(c => Is(c["name"], (string)calendar["name"])))
                    throw new GraphError(409, "ErrorFolderExists", "A folder with the specified name already exists.");
                calendar["id"] = NewId();
                calendar["isDefaultCalendar"] = false;
                Calendars(a[0]).Add(calendar);
                return Reply.Json(201, Shape(calendar, r));
            });
            Route("GET", "users/*/calendars/*", (r, a) => Reply.Json(200, Shape(Calendar(a[0], a[1]), r)));
            Route("POST", "users/*/calendar/events", (r, a) => Reply.Json(201, Shape(AddEvent(Calendar(a[0], null), r.Json()), r)));
            Route("POST", "users/*/calendars/*/events", (r, a) => Reply.Json(201, Shape(AddEvent(Calendar(a[0], a[1]), r.Json()), r)));
            Route("GET", "users/*/calendars/*/events", (r, a) => List(r, Kids(Id(Calendar(a[0], a[1])) + "/events")));
            Route("GET", "users/*/calendarView", (r, a) =>
            {
                var calendar = Calendar(a[0], null);
                if (!r.Query.TryGetValue("startDateTime", out string start) || !r.Query.TryGetValue("endDateTime", out string end))
                    throw new GraphError(400, "ErrorInvalidParameter", "This request requires a time window specified by the query string parameters StartDateTime and EndDateTime.");
                // Only stored events are matched, by their start and end, and recurring events are
                // not expanded into occurrences as Graph's calendarView does.
                return List(r, Kids(Id(calendar) + "/events").Where(e => Time(e["start"]) < Time(end) && Time(e["end"]) > Time(start)));
            });
            Route("GET", "users/*/calendar/events/*", (r, a) => Reply.Json(200, Shape(Event(a[0], a[1]), r)));
            Route("PATCH", "users/*/calendar/events/*", (r, a) =>
            {
                var calendarEvent = Event(a[0], a[1]);
                Merge(calendarEvent, r.Json());
                return Reply.Json(200, Shape(calendarEvent, r));
            });
            Route("DELETE", "users/*/calendar/events/*", (r, a) =>
            {
                var calendarEvent = Event(a[0], a[1]);
                foreach (var calendar in Calendars(a[0])) Kids(Id(calendar) + "/events").Remove(calendarEvent);
                return Reply.Empty();
            });
            Route("GET", "users/*/calendar/events/*/extensions/*", (r, a) => Reply.Json(200,
                ((Event(a[0], a[1])["extensions"] as JsonArray)?.OfType<JsonObject>()
                    .FirstOrDefault(x => Is(x["id"], a[2]) || Is(x["extensionName"], a[2])) ?? throw ItemNotFound()).DeepClone()));
            Route("GET", "users/*/outlook/masterCategories", (r, a) => List(r, Kids(Id(Mailbox(a[0])) + "/masterCategories")));
            Route("POST", "users/*/outlook/masterCategories", (r, a) =>
            {
                var categories = Kids(Id(Mailbox(a[0])) + "/masterCategories");
                var category = Require(r.Json(), "displayName");
                if (categories.Any(c => Is(c["displayName"], (string)category["displayName"])))
                    throw new GraphError(409, "Conflict", "A category with the same name already exists.");
                category["id"] = NewId();
                categories.Add(category);
                return Reply.Json(201, Shape(category, r));
            });
            Route("POST", "users/*/calendar/calendarPermissions", (r, a) => AddPermission(Calendar(a[0], null), r));
            Route("POST", "users/*/calendars/*/calendarPermissions", (r, a) => AddPermission(Calendar(a[0], a[1]), r));
        }

        public Reply Answer(Request r)
        {
            bool pathKnown = false;
            foreach (var (method, pattern, handle) in routes)
            {
                if (pattern.Length != r.Path.Length) continue;
                var args = new List<string>();
                bool match = true;
                for (int i = 0; i < pattern.Length && match; i++)
                {
                    if (pattern[i] == "*") args.Add(r.Path[i]);
                    else match = CI.Equals(pattern[i], r.Path[i]);
                }
                if (!match) continue;
                if (method == r.Method) return handle(r, args.ToArray());
                pathKnown = true;
            }
            throw pathKnown
                ? new GraphError(405, "Request_BadRequest", $"The HTTP method '{r.Method}' is not allowed on this resource.")
                : new GraphError(400, "BadRequest", $"Resource not found for the segment '{r.Path.LastOrDefault()}'.");
        }

        private void Route(string method, string pattern, Func<Request, string[], Reply> handle) =>
            routes.Add((method, pattern.Split('/'), handle));

        // A collection answer: $filter, $count, $top and $skiptoken paging, then $select/$expand on each item.
        private Reply List(Request r, IEnumerable<JsonObject> items)
        {
            var all = items.ToList();
            if (r.Query.TryGetValue("$filter", out string text))
            {
                var filter = new Filter(text);
                // Only the header is checked here, while Graph also requires $count=true for this
                // advanced query.
                if (filter.UsesFunction("endswith") && !CI.Equals(r.Headers.GetValueOrDefault("ConsistencyLevel"), "eventual"))
                    throw new GraphError(400, "Request_UnsupportedQuery", "Operator 'endsWith' is not supported because the 'ConsistencyLevel:eventual' header is missing.");
                all = all.Where(filter.Matches).ToList();
            }
            // The $skiptoken is a plain item offset here, while Graph's is opaque, and $top has no
            // upper limit, unlike Graph, which caps it per resource (999 for users).
            int skip = r.Query.TryGetValue("$skiptoken", out string token) ? int.Parse(token) : 0;
            int top = r.Query.TryGetValue("$top", out string size) ? int.Parse(size) : options.PageSize;
            var body = new JsonObject();
            if (CI.Equals(r.Query.GetValueOrDefault("$count"), "true")) body["@odata.count"] = all.Count;
            body["value"] = new JsonArray(all.Skip(skip).Take(top).Select(o => (JsonNode)Shape(o, r)).ToArray());
            if (skip + top < all.Count)
            {
                var query = r.Query.Where(q => q.Key != "$skiptoken").Select(q => Uri.EscapeDataString(q.Key) + "=" + Uri.EscapeDataString(q.Value))
                    .Append("$skiptoken=" + (skip + top));
                body["@odata.nextLink"] = r.Base + "/" + string.Join("/", r.Path.Select(Uri.EscapeDataString)) + "?" + string.Join("&", query);
            }
            return Reply.Json(200, body);
        }

        // A copy of a stored object as the client asked for it: navigation lists only when expanded, $select.
        private static JsonObject Shape(JsonObject o, Request r)
        {
            var copy = (JsonObject)o.DeepClone();
            string expand = r.Query.GetValueOrDefault("$expand") ?? "";
            foreach (string navigation in new[] { "singleValueExtendedProperties", "extensions" })
            {
                if (copy[navigation] is not JsonArray list) continue;
                var m = Regex.Match(expand, "^" + navigation + @"(?:\(\$filter=(.*)\))?$", RegexOptions.IgnoreCase);
                if (!m.Success) copy.Remove(navigation);
                else if (m.Groups[1].Success)
                {
                    var filter = new Filter(m.Groups[1].Value);
                    foreach (var item in list.Where(x => !filter.Matches(x)).ToList()) list.Remove(item);
                }
            }
            if (r.Query.TryGetValue("$select", out string select) && select != "")
            {
                var keep = select.Split(',');
                foreach (string key in copy.Select(p => p.Key).ToList())
                    if (!keep.Contains(key, CI) && key != "@odata.type") copy.Remove(key);
            }
            return copy;
        }

        private JsonObject CreateUser(JsonObject user)
        {
            // Only these three properties are required here, while Graph also requires
            // accountEnabled and passwordProfile when a user is created.
            Require(user, "userPrincipalName", "displayName", "mailNickname");
            Unique(users.Values, user, "userPrincipalName");
            string id = NewId();
            user["id"] = id;
            TakePassword(id, user);
            users[id] = user;
            Kids(id + "/calendars").Add(new JsonObject(Nodes)
            {
                ["id"] = NewId(),
                ["name"] = "Calendar",
                ["isDefaultCalendar"] = true,
                ["canEdit"] = true,
                ["owner"] = new JsonObject { ["name"] = (string)user["displayName"], ["address"] = (string)(user["mail"] ?? user["userPrincipalName"]) }
            });
            return user;
        }

        private void UpdateUser(JsonObject user, JsonObject patch)
        {
            Unique(users.Values.Where(u => u != user), patch, "userPrincipalName");
            TakePassword(Id(user), patch);
            Merge(user, patch);
        }

        private void TakePassword(string id, JsonObject user)
        {
            if (user["passwordProfile"] is JsonObject profile && profile["password"] != null)
            {
                passwords[id] = (string)profile["password"];
                profile.Remove("password");
            }
        }

        private JsonObject CreateGroup(JsonObject group, string id)
        {
            // Only these two properties are checked here, while Graph also requires mailEnabled
            // and securityEnabled when a group is created.
            Require(group, "displayName", "mailNickname");
            Unique(groups.Values, group, "mailNickname");
            group["id"] = id;
            bool unified = group["groupTypes"] is JsonArray types && types.Any(t => Is(t, "Unified"));
            if (unified || (bool?)group["mailEnabled"] == true) group["mail"] ??= (string)group["mailNickname"] + "@" + options.Domain;
            group["resourceProvisioningOptions"] ??= new JsonArray();
            groups[id] = group;
            return group;
        }

        private void DeleteGroup(JsonObject group)
        {
            string id = Id(group);
            groups.Remove(id);
            teams.Remove(id);
            classes.Remove(id);
            if (group["mail"] != null) group["mail"] = id.Replace("-", "") + (string)group["mail"];
            Delete(group, GroupType);
        }

        private void Delete(JsonObject item, string type)
        {
            item["@odata.type"] = type;
            item["deletedDateTime"] = DateTime.UtcNow.ToString("o");
            deleted[Id(item)] = item;
        }

        private JsonObject Restore(string id)
        {
            var item = deleted.GetValueOrDefault(id) ?? throw Missing(id);
            string prefix = Id(item).Replace("-", "");
            foreach (string key in new[] { "userPrincipalName", "mail" })
                if ((string)item[key] is string value && value.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) item[key] = value[prefix.Length..];
            bool user = Is(item["@odata.type"], UserType);
            Unique(user ? users.Values : groups.Values, item, user ? "userPrincipalName" : "mailNickname");
            deleted.Remove(Id(item));
            item.Remove("deletedDateTime");
            item.Remove("@odata.type");
            (user ? users : groups)[Id(item)] = item;
            return item;
        }

        private Reply AddRef(JsonObject group, string relation, Request r)
        {
            string target = (string)r.Json()["@odata.id"] ?? throw new GraphError(400, "BadRequest", "@odata.id is missing.");
            string userId = target.TrimEnd('/').Split('/').Last();
            var user = users.GetValueOrDefault(userId) ?? throw Missing(userId);
            var list = Refs(Id(group) + "/" + relation);
            if (list.Contains(Id(user), CI))
                throw new GraphError(400, "Request_BadRequest", $"One or more added object references already exist for the following modified properties: '{relation}'.");
            list.Add(Id(user));
            return Reply.Empty();
        }

        private Reply RemoveRef(JsonObject group, string relation, string userId) =>
            Refs(Id(group) + "/" + relation).RemoveAll(x => CI.Equals(x, userId)) > 0 ? Reply.Empty() : throw Missing(userId);

        private JsonObject CreateTeam(JsonObject group, JsonObject body, string template)
        {
            string id = Id(group);
            if (teams.ContainsKey(id)) throw new GraphError(409, "Conflict", "Team already exists");
            if (Refs(id + "/owners").Count == 0) throw new GraphError(400, "BadRequest", "Team owner not found for group " + id);
            bool schoolClass = template == "educationClass" || classes.ContainsKey(id);
            var team = new JsonObject(Nodes)
            {
                ["id"] = id,
                ["displayName"] = (string)group["displayName"],
                ["description"] = (string)group["description"],
                ["isArchived"] = false,
                ["isMembershipLimitedToOwners"] = schoolClass
            };
            Merge(team, body);
            teams[id] = team;
            Kids(id + "/channels").Add(new JsonObject(Nodes) { ["id"] = $"19:{Guid.NewGuid():N}@thread.tacv2", ["displayName"] = "General", ["membershipType"] = "standard" });
            group["resourceProvisioningOptions"] = new JsonArray("Team");
            return team;
        }

        private Reply SendMail(JsonObject sender, JsonObject body)
        {
            if (body["message"] is not JsonObject message) throw new GraphError(400, "ErrorInvalidParameter", "The message is missing.");
            var sent = (JsonObject)message.DeepClone();
            sent["from"] = new JsonObject { ["emailAddress"] = new JsonObject { ["name"] = (string)sender["displayName"], ["address"] = (string)(sender["mail"] ?? sender["userPrincipalName"]) } };
            sent["sentDateTime"] = DateTime.UtcNow.ToString("o");
            var recipients = new[] { "toRecipients", "ccRecipients", "bccRecipients" }
                .SelectMany(field => (message[field] as JsonArray)?.Select(x => (string)x?["emailAddress"]?["address"]) ?? Array.Empty<string>()).ToList();
            if (recipients.Count == 0) throw new GraphError(400, "ErrorInvalidRecipients", "At least one recipient isn't valid.");
            // Sent copies go under a sentItems key that no route reads, and a user's messages list
            // holds only received mail, whereas Graph's messages collection spans all folders,
            // Sent Items included.
            if ((bool?)body["saveToSentItems"] != false) Kids(Id(sender) + "/sentItems").Add(Copy(sent));
            sent.Remove("bccRecipients");
            foreach (var user in users.Values.Where(u => recipients.Any(a => Is(u["mail"], a) || Is(u["userPrincipalName"], a))))
                Kids(Id(user) + "/messages").Add(Copy(sent));
            return Reply.Empty(202);
        }

        private static JsonObject Copy(JsonObject message)
        {
            var copy = (JsonObject)message.DeepClone();
            copy["id"] = NewId();
            return copy;
        }

        private JsonObject AddEvent(JsonObject calendar, JsonObject calendarEvent)
        {
            calendarEvent["id"] = NewId();
            calendarEvent["createdDateTime"] = DateTime.UtcNow.ToString("o");
            foreach (var extension in (calendarEvent["extensions"] as JsonArray)?.OfType<JsonObject>() ?? Enumerable.Empty<JsonObject>())
                extension["id"] = "Microsoft.OutlookServices.OpenTypeExtension." + (string)extension["extensionName"];
            Kids(Id(calendar) + "/events").Add(calendarEvent);
            return calendarEvent;
        }

        private Reply AddPermission(JsonObject calendar, Request r)
        {
            var permission = r.Json();
            string address = (string)permission["emailAddress"]?["address"] ?? throw new GraphError(400, "ErrorInvalidParameter", "emailAddress is missing.");
            var list = Kids(Id(calendar) + "/calendarPermissions");
            if (list.Any(p => Is(p["emailAddress"]?["address"], address)))
                throw new GraphError(409, "ErrorItemAlreadyExists", "A permission for this recipient already exists.");
            var group = groups.Values.FirstOrDefault(g => Is(g["mail"], address));
            if (group != null && !((bool?)group["mailEnabled"] == true && (bool?)group["securityEnabled"] == true))
                throw new GraphError(500, "ErrorInternalServerError", "An internal server error occurred. The operation failed.");
            permission["id"] = NewId();
            list.Add(permission);
            return Reply.Json(201, Shape(permission, r));
        }

        private JsonObject FindUser(string key) =>
            users.GetValueOrDefault(key) ?? users.Values.FirstOrDefault(u => Is(u["userPrincipalName"], key));

        private JsonObject User(string key) => FindUser(key) ?? throw Missing(key);

        /// <summary>A user seen through the mail and calendar service, which names a missing one differently.</summary>
        private JsonObject Mailbox(string key) => FindUser(key) ?? throw new GraphError(404, "ResourceNotFound", $"Resource '{key}' could not be discovered.");

        private JsonObject Group(string id) => groups.GetValueOrDefault(id) ?? throw Missing(id);

        private JsonObject Class(string id) => classes.GetValueOrDefault(id) ?? throw Missing(id);

        private JsonObject Team(string id) => teams.GetValueOrDefault(id) ?? throw new GraphError(404, "NotFound", "No team found with Group Id " + id);

        private string Channel(string team, string channel) =>
            Id(Kids(Id(Team(team)) + "/channels").FirstOrDefault(c => Is(c["id"], channel)) ?? throw new GraphError(404, "NotFound", $"Channel '{channel}' was not found."));

        private List<JsonObject> Calendars(string user) => Kids(Id(Mailbox(user)) + "/calendars");

        private JsonObject Calendar(string user, string id) => id == null
            ? Calendars(user).First(c => (bool?)c["isDefaultCalendar"] == true)
            : Calendars(user).FirstOrDefault(c => Is(c["id"], id)) ?? throw ItemNotFound();

        private JsonObject Event(string user, string id) =>
            Calendars(user).SelectMany(c => Kids(Id(c) + "/events")).FirstOrDefault(e => Is(e["id"], id)) ?? throw ItemNotFound();

        private static Reply Remove(List<JsonObject> list, string id) =>
            list.RemoveAll(x => Is(x["id"], id)) > 0 ? Reply.Empty() : throw new GraphError(404, "NotFound", $"Resource '{id}' was not found.");

        private List<JsonObject> Kids(string key) => kids.TryGetValue(key, out var list) ? list : kids[key] = new List<JsonObject>();

        private List<string> Refs(string key) => refs.TryGetValue(key, out var list) ? list : refs[key] = new List<string>();

        private static GraphError Missing(string id) =>
            new(404, "Request_ResourceNotFound", $"Resource '{id}' does not exist or one of its queried reference-property objects are not present.");

        private static GraphError ItemNotFound() => new(404, "ErrorItemNotFound", "The specified object was not found in the store.");

        private static JsonObject Require(JsonObject item, params string[] properties)
        {
            foreach (string property in properties)
                if (string.IsNullOrWhiteSpace((string)item[property]))
                    throw new GraphError(400, "Request_BadRequest", $"Property '{property}' is required.");
            return item;
        }

        private static void Unique(IEnumerable<JsonObject> others, JsonObject item, string property)
        {
            string value = (string)item[property];
            if (value == null || !others.Any(o => Is(o[property], value))) return;
            string message = $"Another object with the same value for property {property} already exists.";
            throw new GraphError(400, "Request_BadRequest", message,
                new JsonArray(new JsonObject { ["code"] = "ObjectConflict", ["message"] = message, ["target"] = property }));
        }

        private static void Merge(JsonObject target, JsonObject patch)
        {
            foreach (var (key, value) in patch.ToList())
                if (key != "id" && !key.Contains("@odata")) target[key] = value?.DeepClone();
        }

        private static string Between(string text, string start, string end)
        {
            int i = text?.IndexOf(start, StringComparison.OrdinalIgnoreCase) ?? -1;
            if (i < 0) return null;
            int j = text.IndexOf(end, i + start.Length, StringComparison.Ordinal);
            return j < 0 ? null : text[(i + start.Length)..j];
        }

        private static DateTime Time(JsonNode dateTimeTimeZone) =>
            Time(dateTimeTimeZone is JsonObject o ? (string)o["dateTime"] : (string)dateTimeTimeZone);

        /// <summary>
        /// The timeZone of a dateTimeTimeZone object is ignored, so each dateTime is compared as
        /// written, unlike Graph, which reads it in the given zone.
        /// </summary>
        private static DateTime Time(string text) =>
            text == null ? DateTime.MinValue : DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);

        private static bool Is(JsonNode node, string value) =>
            node is JsonValue v && v.TryGetValue(out string s) && string.Equals(s, value, StringComparison.OrdinalIgnoreCase);

        private static string Id(JsonObject item) => (string)item["id"];

        private static string NewId() => Guid.NewGuid().ToString();
    }
}
