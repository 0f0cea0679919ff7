/*
 * Installs Teams apps into a team and adds or removes tabs on the team's primary channel through
 * the shared graphClient. Graph 404 responses are turned into UMSException NotFound, and other
 * errors are rethrown. To create a tab, the caller supplies a JSON template.
 * ReplaceVariablesInJson fills its placeholders with the app, team and primary channel ids, and
 * the result is deserialized into a TeamsTab. That tab is posted only when no existing tab on the
 * channel has the same configuration entity id. The constructor can swap the supplied client for
 * one that targets the beta endpoint.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.Graph.Models.ODataErrors;
using Microsoft.Graph.Teams.Item.Channels.Item.FilesFolder;
using Microsoft.Graph.Teams.Item.Channels.Item.Tabs;
using Microsoft.Graph.Teams.Item.PrimaryChannel;
using Microsoft.Graph.Teams.Item.PrimaryChannel.FilesFolder;
using Microsoft.Kiota.Abstractions;
using UMS;
using File = System.IO.File;
using Entity = Microsoft.Graph.Models.Entity;
using System.Text.Json;
using System.Web;
#pragma warning disable IDE0130
namespace Graph.API
{
    public class TeamsApps : CommonGraphFunctions
    {
        /// <summary>
        ///     Constructor.
        /// </summary>
        public TeamsApps(GraphServiceClient graphClient, bool useBetaEndpoint = false, ConnectionSettings connectionSettings = null)
        {
            //Set base graph client.
            this.graphClient = graphClient ??
                               throw new ArgumentNullException(nameof(graphClient), "Cannot be null");
            //Use beta endpoint
            if (this.graphClient != null)
            {
                if (useBetaEndpoint)
                {
                    //Single-tenant.
                    var credentials = new Azure.Identity.ClientSecretCredential(connectionSettings.TenantId, connectionSettings.ClientId, connectionSettings.ClientSecret);
                    this.graphClient = new(credentials, null, baseUrl: connectionSettings.BaseUrl?.Replace("/v1.0", "/beta") ?? "https://graph.microsoft.com/beta");
                }
            }
        }

        /// <summary>
        /// Installs the catalog app only if no installation with that teamsAppId already exists, so
        /// repeated calls add no duplicates.
        /// </summary>
        public async Task AddAppToTeamAsync(string TeamId, string appId)
        {
            if (string.IsNullOrWhiteSpace(TeamId) || string.IsNullOrWhiteSpace(appId))
            {
                throw new Exception("TeamId or AppId cannot be null.");
            }
            try
            {
                var apps = await graphClient.Teams[TeamId].InstalledApps.GetAsync(r =>
                {
                    // Single quotes are doubled to escape the OData string literal, so a'b is sent
                    // as a''b.
                    r.QueryParameters.Filter = $"teamsAppDefinition/teamsAppId eq '{appId.Replace("'", "''")}'";
                    r.QueryParameters.Expand = new[] { "teamsAppDefinition" };
                });
                if (apps.Value.Count == 0)
                {
                    try
                    {
                        TeamsAppInstallation app = new TeamsAppInstallation()
                        {
                            AdditionalData = new Dictionary<string, object>()
                            {
                                { "teamsApp@odata.bind", $"https://graph.microsoft.com/v1.0/appCatalogs/teamsApps/{appId}" }
                            }
                        };
                        await graphClient.Teams[TeamId].InstalledApps.PostAsync(app);
                    }
                    catch (ODataError e)
                    {
                        // A 404 here means the catalog has no app with that id, so it is reported
                        // as SemanticError. The new UMSException is not an ODataError, so it
                        // passes through the outer catch unchanged.
                        if (e.ResponseStatusCode == 404)
                        {
                            throw new UMSException($"AppId not found.", e, UMSExceptionCode.SemanticError);
                        }
                        else
                        {
                            throw;
                        }
                    }
                }
            }
            catch (ODataError e)
            {
                // A 404 from the installed-apps query means the team itself was not found.
                if (e.ResponseStatusCode == 404)
                {
                    throw new UMSException(UMSExceptionCode.NotFound, e);
                }
                else
                {
                    throw;
                }
            }
        }
        /// <summary>
        /// Returns a tab id from the team's primary channel. If a tab with a matching entity id
        /// already exists, its id is returned; otherwise the id of the newly created tab is
        /// returned.
        /// </summary>
        public async Task<string> AddAppTabToTeamAsync(string TeamId, string appId, string json)
        {
               if (string.IsNullOrWhiteSpace(TeamId))
            {
                throw new ArgumentNullException(nameof(TeamId), "Cannot be null");
            }
            if (string.IsNullOrWhiteSpace(appId))
            {
                throw new ArgumentNullException(nameof(appId), "Cannot be null");
            }
            if (string.IsNullOrWhiteSpace(json))
            {
                throw new ArgumentNullException(nameof(json), "Cannot be null");
            }
            // Get Channel.
            Channel channel;
            try
            {
                channel = await graphClient.Teams[TeamId].PrimaryChannel.GetAsync();
            }
            catch (ODataError e)
            {
                if (e.ResponseStatusCode == 404)
                {
                    throw new UMSException(UMSExceptionCode.NotFound, e);
                }
                else
                {
                    throw;
                }
            }

            // Placeholders are filled before parsing so that the real ids end up inside the
            // deserialized tab properties.
            json = ReplaceVariablesInJson(json, appId, TeamId, channel.Id);
            // Case-insensitive matching lets template property names differ in case from the
            // TeamsTab properties.
            var newtab = System.Text.Json.JsonSerializer.Deserialize<TeamsTab>(json, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });

            var tabs = (await graphClient.Teams[TeamId].Channels[channel.Id].Tabs.GetAsync()).Value;
            TeamsTab tab = tabs.FirstOrDefault(x => (x.Configuration.EntityId) == newtab.Configuration.EntityId);
            //Add if it doesn't exist already.
            if (tab == null)
            {
                newtab.Configuration.OdataType = null;
                return (await graphClient.Teams[TeamId].Channels[channel.Id].Tabs.PostAsync(newtab)).Id;
            }
            // An existing matching tab is returned as it is, and the template's other settings are
            // not applied to it.
            return tab.Id;
        }

        /// <param name="appId">This is not teamsAppId.<br />It's the specific app installation id.<br />It could be found from InstalledApps property by filtering with teamsAppDefinition/teamsAppId.</param>
        /// <exception cref="UMSException"></exception>
        public async Task DeleteTeamApp(string TeamId, string appId)
        {          
            try
            {
                await graphClient.Teams[TeamId].InstalledApps[appId].DeleteAsync();
            }
            catch (ODataError e)
            {
                // A 404 means either the team or the installation id was not found.
                if (e.ResponseStatusCode == 404)
                {
                    throw new UMSException(UMSExceptionCode.NotFound, e);
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Only tabs on the primary channel are reachable here, so a tab id from another channel
        /// ends in a 404 and NotFound.
        /// </summary>
        public async Task DeleteTeamAppTab(string TeamId, string tabId)
        {
            try
            {
                // The primary channel id is fetched first because tab routes need a channel id.
                string channelId = (await graphClient.Teams[TeamId].PrimaryChannel.GetAsync()).Id;
                await graphClient.Teams[TeamId].Channels[channelId].Tabs[tabId].DeleteAsync();
            }
            catch (ODataError e)
            {
                if (e.ResponseStatusCode == 404)
                {
                    throw new UMSException(UMSExceptionCode.NotFound, e);
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Raw placeholders like ${TeamId} are inserted unchanged. Encoded ones like $enc{TeamId}
        /// are URL-encoded first, so a space becomes +. After that, each $replace directive is
        /// evaluated.
        /// </summary>
        private static string ReplaceVariablesInJson(string json, string appId, string teamId, string channelId)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                // A blank template yields an empty string rather than an exception.
                return "";
            }
            // Context variables.
            //Raw variables:
            json = json.Replace("${AppId}", appId);
            json = json.Replace("${TeamId}", teamId);
            json = json.Replace("${ChannelId}", channelId);
            //Encoded variables:
            json = json.Replace("$enc{AppId}", HttpUtility.UrlEncode(appId));
            json = json.Replace("$enc{TeamId}", HttpUtility.UrlEncode(teamId));
            json = json.Replace("$enc{ChannelId}", HttpUtility.UrlEncode(channelId));
            //Replace variables:            
            bool loop = true;
            while (loop)
            {
                var indexStart = json.IndexOf("$replace{");
                // Each pass handles the first remaining directive. For example, in
                // $replace{ab-cd,'-','_'}, code is ab-cd (the text between the brace and the first
                // comma). The second field becomes - and the third becomes _ once quotes and the
                // trailing brace are stripped. The result, ab_cd, replaces the whole directive.
                if (indexStart > 0)
                {
                    var cut = json.Substring(indexStart, json.Length - indexStart);
                    var indexEnd = cut.IndexOf('}');
                    // A directive with no closing brace anywhere after it makes the whole call
                    // fail.
                    if (indexEnd < 0)
                    {
                        throw new Exception("Syntax error in replace.");
                    }
                    var replace = cut.Substring(0, indexEnd + 1);
                    // The split runs over everything after the directive's start, but only the
                    // first three fields are used.
                    var parameters = cut.Split(',');
                    var code = parameters[0].Split('{')[1];
                    var substring = parameters[1].Replace("'", "");
                    var substituteTo = parameters[2].Split('}')[0].Replace("'", "");
                    var result = code.Replace(substring, substituteTo);
                    // Every identical copy of the directive is replaced at once, so duplicates
                    // cost only a single pass.
                    json = json.Replace(replace, result);
                }
                else
                {
                    // The loop stops once no further directive is found.
                    loop = false;
                }
            }
            return json;
        }
    }
}
