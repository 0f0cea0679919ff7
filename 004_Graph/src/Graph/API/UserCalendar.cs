/*
 * Wraps Microsoft Graph calendar, event, category and calendar-permission calls for a given user,
 * giving callers plain lists and objects in place of Graph's paged responses. Every public method
 * checks its required arguments, sends one Graph request through the inherited graphClient, and
 * turns chosen 404 and 409 OData errors into UMSException codes. Any other error is rethrown
 * unchanged. List methods pass the first response to a PageIterator, which follows the next-page
 * links and adds each item to a local list. Event reads ask Graph to include the two single-value
 * extended properties named in singleValueExtendedPropertiesExpand.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.Graph.Models.ODataErrors;
using Microsoft.Kiota.Abstractions.Serialization;
using System.Linq;
using UMS;
#pragma warning disable CA1031 // Do not catch general exception types

namespace Graph.API
{
    /// <summary>
    /// Has no state of its own beyond the expand string; the Graph client lives in the inherited
    /// graphClient field set by the constructor.
    /// </summary>
    public class UserCalendar : CommonGraphFunctions
    {
        /// <summary>
        /// OData $expand clause whose $filter keeps only the two single-value extended properties
        /// whose Id matches one of the two quoted strings, so events come back carrying just those
        /// properties. GetEvent always sends it; GetEvents sends it only when no query options are
        /// in play. It is a public, writable field, so a caller can change what later calls expand.
        /// </summary>
        public string singleValueExtendedPropertiesExpand = "singleValueExtendedProperties($filter=(Id eq 'String {01638372-5F96-43b2-A403-B504ED14A921} Name UMS' or Id eq 'String {01638372-5F96-43b2-A403-B504ED14A921} Name Skemabrikker Exchange - ID'))";

        /// <summary>
        /// Every method calls Graph through the client stored here, so it must be set before any
        /// call is made.
        /// </summary>
        public UserCalendar(GraphServiceClient graphClient)
        {
            this.graphClient = graphClient;
        }

        /// <summary>
        /// With properties null, Select stays null and Graph returns its default calendar fields.
        /// </summary>
        public async Task<List<Calendar>> GetCalendars(string UserID, List<string>? properties = null)
        {
            if (UserID is null)
            {
                throw new ArgumentNullException(nameof(UserID), "Cannot be null");
            }

            try
            {
                // Collects calendars from every page. It is a local, so no results are shared
                // between calls.
                List<Calendar> allResults = new();

                var result = await graphClient.Users[UserID].Calendars.GetAsync((requestConfiguration) =>
                {
                    requestConfiguration.QueryParameters.Select = properties?.ToArray();
                });

                var pageIterator = Microsoft.Graph.PageIterator<Calendar, CalendarCollectionResponse>
                                .CreatePageIterator(
                                    graphClient,
                                    result,
                                    (item) =>
                                    {
                                        // Skips any calendar whose Id is already in the list,
                                        // using an ordinal (case-sensitive) comparison. Each check
                                        // scans the whole list, so a repeated calendar across
                                        // pages is kept once, in its first position.
                                        if (allResults.FirstOrDefault(x => x.Id.Equals(item.Id, StringComparison.Ordinal)) == null)
                                        {
                                            allResults.Add(item);
                                        }

                                        // Returning true tells the iterator to keep fetching
                                        // pages; false would stop after the current item.
                                        return true;
                                    });

                // Follows the next-page links until none remain, running the callback above for
                // every calendar on every page, including the first.
                await pageIterator.IterateAsync();

                return allResults;
            }
            catch (ODataError odataError)
            {
                // Only 404s are translated. A "ResourceNotFound" code becomes NotFound, any other
                // 404 becomes ServerError, and a non-404 error is rethrown with its original
                // stack.
                if ((int)odataError.ResponseStatusCode == 404)
                {
                    if (odataError.Error.Code == "ResourceNotFound")
                    {
                        throw new UMSException(UMSExceptionCode.NotFound);
                    }
                    throw new UMSException(UMSExceptionCode.ServerError);
                }
                throw;
            }
        }

        /// <summary>
        /// Reads one calendar by Id, with the same Select handling and 404 mapping as GetCalendars.
        /// </summary>
        public async Task<Calendar> GetCalendar(string UserID, string CalendarID, List<string>? properties = null)
        {
            if (UserID is null)
            {
                throw new ArgumentNullException(nameof(UserID), "Cannot be null");
            }

            if (CalendarID is null)
            {
                throw new ArgumentNullException(nameof(CalendarID), "Cannot be null");
            }

            try
            {
                return await graphClient.Users[UserID].Calendars[CalendarID].GetAsync((requestConfiguration) =>
                {
                    requestConfiguration.QueryParameters.Select = properties?.ToArray();
                });
            }
            catch (ODataError odataError)
            {
                if ((int)odataError.ResponseStatusCode == 404)
                {
                    if (odataError.Error.Code == "ResourceNotFound")
                    {
                        throw new UMSException(UMSExceptionCode.NotFound);
                    }
                    throw new UMSException(UMSExceptionCode.ServerError);
                }
                throw;
            }
        }

        /// <summary>
        /// Posts the event to the user's default calendar and returns the event as Graph created
        /// it, which is a separate object from the one passed in.
        /// </summary>
        public async Task<Event> CreateEvent(string UserID, Event calendarEvent)
        {
            if (UserID is null)
            {
                throw new ArgumentNullException(nameof(UserID), "Cannot be null");
            }

            if (calendarEvent is null)
            {
                throw new ArgumentNullException(nameof(calendarEvent), "Cannot be null");
            }

            try
            {
                return await graphClient.Users[UserID].Calendar.Events.PostAsync(calendarEvent);
            }
            catch (ODataError odataError)
            {
                // Unlike the calendar reads, a 404 with a code other than "ResourceNotFound" is
                // rethrown as the original ODataError, not turned into ServerError.
                if ((int)odataError.ResponseStatusCode == 404)
                {
                    if (odataError.Error.Code == "ResourceNotFound")
                    {
                        throw new UMSException(UMSExceptionCode.NotFound);
                    }
                    throw;
                }
                throw;
            }
        }

        /// <summary>
        /// Same as the overload above, but it posts into the calendar given by CalendarID and not
        /// the default calendar.
        /// </summary>
        public async Task<Event> CreateEvent(string UserID, string CalendarID, Event calendarEvent)
        {
            if (UserID is null)
            {
                throw new ArgumentNullException(nameof(UserID), "Cannot be null");
            }

            if (CalendarID is null)
            {
                throw new ArgumentNullException(nameof(CalendarID), "Cannot be null");
            }
            if (calendarEvent is null)
            {
                throw new ArgumentNullException(nameof(calendarEvent), "Cannot be null");
            }

            try
            {
                return await graphClient.Users[UserID].Calendars[CalendarID].Events.PostAsync(calendarEvent);
            }
            catch (ODataError odataError)
            {
                if ((int)odataError.ResponseStatusCode == 404)
                {
                    if (odataError.Error.Code == "ResourceNotFound")
                    {
                        throw new UMSException(UMSExceptionCode.NotFound);
                    }
                    throw;
                }
                throw;
            }
        }

        /// <summary>
        /// Patches an event in the default calendar. The event's own Id picks the target, so it
        /// must be filled in.
        /// </summary>
        public async Task<Event> UpdateEvent(string UserID, Event calendarEvent)
        {
            if (UserID is null)
            {
                throw new ArgumentNullException(nameof(UserID), "Cannot be null");
            }

            if (calendarEvent is null)
            {
                throw new ArgumentNullException(nameof(calendarEvent), "Cannot be null");
            }

            if (calendarEvent.Id is null)
            {
                throw new ArgumentNullException(nameof(calendarEvent.Id), "Cannot be null");
            }

            try
            {
                // The whole event object is sent as the PATCH body, so every property set on it is
                // sent to Graph.
                return await graphClient.Users[UserID].Calendar.Events[calendarEvent.Id].PatchAsync(calendarEvent);
            }
            catch (ODataError odataError)
            {
                if ((int)odataError.ResponseStatusCode == 404)
                {
                    // "ResourceNotFound" maps to NotFound, while "ErrorItemNotFound" (the event Id
                    // is not found) maps to ServerError. Any other 404 code is rethrown as is.
                    switch (odataError.Error.Code)
                    {
                        case "ResourceNotFound":
                            throw new UMSException(UMSExceptionCode.NotFound);
                        case "ErrorItemNotFound":
                            throw new UMSException(UMSExceptionCode.ServerError);
                        default:
                            throw;
                    }
                }
                throw;
            }
        }

        /// <summary>
        /// Reads one event from the user's default calendar by Id.
        /// </summary>
        public async Task<Event> GetEvent(string UserID, string EventID, List<string>? properties = null)
        {
            if (UserID is null)
            {
                throw new ArgumentNullException(nameof(UserID), "Cannot be null");
            }

            if (EventID is null)
            {
                throw new ArgumentNullException(nameof(EventID), "Cannot be null");
            }

            try
            {
                return await graphClient.Users[UserID].Calendar.Events[EventID].GetAsync((requestConfiguration) =>
                {
                    // The extended-property expand is sent even when a Select list is given, so
                    // the two properties come back alongside the selected fields.
                    requestConfiguration.QueryParameters.Expand = new string[] { singleValueExtendedPropertiesExpand };
                    requestConfiguration.QueryParameters.Select = properties?.ToArray();
                });
            }
            catch (ODataError odataError)
            {
                if ((int)odataError.ResponseStatusCode == 404)
                {
                    switch (odataError.Error.Code)
                    {
                        case "ResourceNotFound":
                            throw new UMSException(UMSExceptionCode.NotFound);
                        case "ErrorItemNotFound":
                            throw new UMSException(UMSExceptionCode.ServerError);
                        default:
                            throw;
                    }
                }
                throw;
            }
        }

        /// <summary>
        /// With no CalendarID, events come from the user's calendar view between the two times.
        /// With a CalendarID, they come from that calendar's events filtered by start time.
        /// properties and queryOptions can shape the request, and every page is gathered into one
        /// list.
        /// </summary>
        public async Task<List<Event>> GetEvents(string UserID, string? CalendarID = null, DateTime? StartDatime = null, DateTime? EndDatime = null, List<string>? properties = null, List<KeyValuePair<string, string>>? queryOptions = null)
        {
            if (UserID is null)
            {
                throw new ArgumentNullException(nameof(UserID), "Cannot be null");
            }

            // A missing bound becomes DateTime.MinValue or DateTime.MaxValue. The window is then
            // effectively open on that side, and both bounds always have a value when the request
            // is built below.
            if (StartDatime == null)
            {
                StartDatime = DateTime.MinValue;
            }
            if (EndDatime == null)
            {
                EndDatime = DateTime.MaxValue;
            }

            List<KeyValuePair<string, string>> queryOptions2 = new();

            if (properties is not null)
            {
                // The properties are joined into one comma string under the key "Select", so they
                // travel through the same key/value path as caller options. For example,
                // ["subject","start"] becomes "subject,start" and is split back into an array when
                // the request is built.
                string propertiesString = string.Join(",", properties);
                KeyValuePair<string, string> propertieselectkeyvalue = new("Select", propertiesString);
                queryOptions2.Add(propertieselectkeyvalue);
            }

            // Merges the Select entry with the caller's queryOptions. Only the "Filter" and
            // "Select" keys of the result are read below.
            List<KeyValuePair<string, string>> allqueryOptions = Common.AddQueryOptions(queryOptions2, queryOptions);

            try
            {
                List<Event> allResults = new List<Event>();

                EventCollectionResponse result;

                if (CalendarID is null)
                {
                    result = await graphClient.Users[UserID].CalendarView.GetAsync((requestConfiguration) =>
                    {
                        // Bounds are written as invariant "yyyy-MM-ddTHH:mm" strings, so seconds
                        // and fractions are dropped and culture settings cannot change the digits.
                        requestConfiguration.QueryParameters.StartDateTime = StartDatime?.ToString("yyyy-MM-ddTHH:mm", System.Globalization.CultureInfo.InvariantCulture);
                        requestConfiguration.QueryParameters.EndDateTime = EndDatime?.ToString("yyyy-MM-ddTHH:mm", System.Globalization.CultureInfo.InvariantCulture);

                        // The expand is added only when there are no options at all. Passing
                        // properties therefore also drops the extended properties from the
                        // results.
                        if (allqueryOptions.Count == 0)
                        {
                            requestConfiguration.QueryParameters.Expand = new string[] { singleValueExtendedPropertiesExpand };
                        }

                        // FirstOrDefault on KeyValuePair returns a default pair whose Key is null
                        // when nothing matches. The null-Key check is what tells "no filter"
                        // apart, and only the first "Filter" entry, in any letter case, is used.
                        var Filter = allqueryOptions.FirstOrDefault(x => x.Key.Equals("Filter", StringComparison.OrdinalIgnoreCase));
                        if (Filter.Key is not null)
                        {
                            requestConfiguration.QueryParameters.Filter = Filter.Value;
                        }

                        var Select = allqueryOptions.FirstOrDefault(x => x.Key.Equals("Select", StringComparison.OrdinalIgnoreCase));
                        if (Select.Key is not null)
                        {
                            // The comma string is split back into field names, and each is sent as
                            // written, including any spaces around the commas.
                            requestConfiguration.QueryParameters.Select = Select.Value.Split(',');
                        }
                    });
                }
                else
                {
                    result = await graphClient.Users[UserID].Calendars[CalendarID].Events.GetAsync((requestConfiguration) =>
                    {
                        // This branch follows the same option rules as the calendar-view branch,
                        // but the time window is turned into an OData filter instead of view
                        // parameters.
                        if (allqueryOptions.Count == 0)
                        {
                            requestConfiguration.QueryParameters.Expand = new string[] { singleValueExtendedPropertiesExpand };
                        }

                        var Filter = allqueryOptions.FirstOrDefault(x => x.Key.Equals("Filter", StringComparison.OrdinalIgnoreCase));
                        if (Filter.Key is not null)
                        {
                            requestConfiguration.QueryParameters.Filter = Filter.Value;
                        }
                        // The window only tests the event's start/dateTime. An event that starts
                        // before StartDatime but runs into the window is left out.
                        string filterString = $"start/dateTime ge '{StartDatime.Value.ToString("yyyy-MM-ddTHH:mm", System.Globalization.CultureInfo.InvariantCulture)}' and start/dateTime le '{EndDatime.Value.ToString("yyyy-MM-ddTHH:mm", System.Globalization.CultureInfo.InvariantCulture)}'";
                        // A caller filter is wrapped in parentheses and ANDed with the window. For
                        // example, "isAllDay eq true" becomes "(isAllDay eq true) and
                        // start/dateTime ge '…' and start/dateTime le '…'", so an OR inside the
                        // caller filter cannot escape the window.
                        requestConfiguration.QueryParameters.Filter = (String.IsNullOrWhiteSpace(requestConfiguration.QueryParameters.Filter) ? "" : "(" + requestConfiguration.QueryParameters.Filter + ") and ") + filterString;

                        var Select = allqueryOptions.FirstOrDefault(x => x.Key.Equals("Select", StringComparison.OrdinalIgnoreCase));
                        if (Select.Key is not null)
                        {
                            requestConfiguration.QueryParameters.Select = Select.Value.Split(',');
                        }
                    });
                }
                

                var pageIterator = Microsoft.Graph.PageIterator<Event, EventCollectionResponse>
                                .CreatePageIterator(
                                    graphClient,
                                    result,
                                    (item) =>
                                    {
                                        // Events are added without any duplicate check, unlike
                                        // calendars in GetCalendars.
                                        allResults.Add(item);

                                        return true;
                                    });

                await pageIterator.IterateAsync();

                return allResults;
            }
            catch (ODataError odataError)
            {
                // A "ResourceNotFound" 404 becomes NotFound, and every other error is rethrown
                // unchanged.
                if ((int)odataError.ResponseStatusCode == 404)
                {
                    if (odataError.Error.Code == "ResourceNotFound")
                    {
                        throw new UMSException(UMSExceptionCode.NotFound);
                    }
                    throw;
                }
                throw;
            }
        }

        /// <summary>
        /// Reads one open extension, by its Id, from an event in the default calendar.
        /// </summary>
        public async Task<Microsoft.Graph.Models.Extension> GetEventExtension(string UserID, string EventID, string ExtensionID)
        {
            if (UserID is null)
            {
                throw new ArgumentNullException(nameof(UserID), "Cannot be null");
            }

            if (EventID is null)
            {
                throw new ArgumentNullException(nameof(EventID), "Cannot be null");
            }
            try
            {
                return await graphClient.Users[UserID].Calendar.Events[EventID].Extensions[ExtensionID].GetAsync();
            }
            catch (ODataError odataError)
            {
                if ((int)odataError.ResponseStatusCode == 404)
                {
                    if (odataError.Error.Code == "ResourceNotFound")
                    {
                        throw new UMSException(UMSExceptionCode.NotFound);
                    }
                    throw;
                }
                throw;
            }
        }

        /// <summary>
        /// Deletes an event from the default calendar. An event that is already gone counts as
        /// success.
        /// </summary>
        public async Task DeleteEvent(string UserID, string EventID)
        {
            if (UserID is null)
            {
                throw new ArgumentNullException(nameof(UserID), "Cannot be null");
            }

            if (EventID is null)
            {
                throw new ArgumentNullException(nameof(EventID), "Cannot be null");
            }

            try
            {
                await graphClient.Users[UserID].Calendar.Events[EventID].DeleteAsync();
            }
            catch (ODataError odataError)
            {
                if ((int)odataError.ResponseStatusCode == 404)
                {
                    switch (odataError.Error.Code)
                    {
                        // "ResourceNotFound" still becomes NotFound, but "ErrorItemNotFound"
                        // returns normally, so deleting the same event twice does not fail.
                        case "ResourceNotFound":
                            throw new UMSException(UMSExceptionCode.NotFound);
                        case "ErrorItemNotFound":
                            return;
                        default:
                            throw;
                    }
                }
                throw;
            }
        }

        /// <summary>
        /// Adds a category to the user's master category list and returns the created category.
        /// </summary>
        public async Task<OutlookCategory> CreateCategory(string UserID, OutlookCategory outlookCategory)
        {
            if (UserID is null)
            {
                throw new ArgumentNullException(nameof(UserID), "Cannot be null");
            }
            if (outlookCategory is null)
            {
                throw new ArgumentNullException(nameof(outlookCategory), "Cannot be null");
            }

            try
            {
                return await graphClient.Users[UserID].Outlook.MasterCategories.PostAsync(outlookCategory);
            }
            catch (ODataError odataError)
            {
                switch ((int)odataError.ResponseStatusCode)
                {
                    case 404:
                        if (odataError.Error.Code == "ResourceNotFound")
                        {
                            throw new UMSException(UMSExceptionCode.NotFound);
                        }
                        throw;
                    // A 409 conflict becomes AlreadyExists, so a caller can treat creating an
                    // existing category as a known case instead of a Graph error.
                    case 409:
                        throw new UMSException(UMSExceptionCode.AlreadyExists);
                    default:
                        throw;
                }
            }
        }

        /// <summary>
        /// Returns the user's full master category list, gathered across all pages.
        /// </summary>
        public async Task<List<OutlookCategory>> GetMasterCategories(string UserID)
        {
            if (UserID is null)
            {
                throw new ArgumentNullException(nameof(UserID), "Cannot be null");
            }

            try
            {
                List<OutlookCategory> allResults = new List<OutlookCategory>();

                OutlookCategoryCollectionResponse result = await graphClient.Users[UserID].Outlook.MasterCategories.GetAsync();

                var pageIterator = Microsoft.Graph.PageIterator<OutlookCategory, OutlookCategoryCollectionResponse>
                                .CreatePageIterator(
                                    graphClient,
                                    result,
                                    (item) =>
                                    {
                                        allResults.Add(item);
                                        return true;
                                    });

                await pageIterator.IterateAsync();

                return allResults;
            }
            catch (ODataError odataError)
            {
                if ((int)odataError.ResponseStatusCode == 404)
                {
                    switch (odataError.Error.Code)
                    {
                        // The user lookup decides the outcome: if it yields null, the user is
                        // reported as NotFound; otherwise the original mailbox error is rethrown.
                        case "MailboxNotEnabledForRESTAPI":
                            // May be because mailbox is not materialized, where "Get a user" works, but this doesn't.
                            // https://learn.microsoft.com/en-us/graph/use-the-api#accessing-inactive-or-unmaterialized-mailboxes

                            User? user = await GetUserAsync(UserID);

                            if (user is null)
                            {
                                throw new UMSException(UMSExceptionCode.NotFound);
                            }

                            // Rethrows the ODataError this catch caught, even though an await ran
                            // in between.
                            throw;

                        // Both "ErrorInvalidUser" and "ResourceNotFound" are reported as NotFound.
                        case "ErrorInvalidUser":
                        case "ResourceNotFound":
                            throw new UMSException(UMSExceptionCode.NotFound);

                        default:
                            throw;
                    }
                }

                throw;
            }
        }

        /// <summary>
        /// Adds a sharing permission to the user's default calendar and returns the permission
        /// Graph created.
        /// </summary>
        public async Task<CalendarPermission> SetPermission(string UserID, CalendarPermission calendarPermission)
        {
            if (UserID is null)
            {
                throw new ArgumentNullException(nameof(UserID), "Cannot be null");
            }
            if (calendarPermission is null)
            {
                throw new ArgumentNullException(nameof(calendarPermission), "Cannot be null");
            }

            try
            {
                return await graphClient.Users[UserID].Calendar.CalendarPermissions.PostAsync(calendarPermission);
            }
            catch (ODataError odataError)
            {
                switch ((int)odataError.ResponseStatusCode)
                {
                    case 404:
                        if (odataError.Error.Code == "ResourceNotFound")
                        {
                            throw new UMSException(UMSExceptionCode.NotFound);
                        }
                        throw;
                    // A 500 is wrapped in a plain Exception whose message describes the group
                    // requirement. The ODataError is kept as InnerException for its details.
                    case 500:
                        throw new Exception("If using a group as a permission then this group must be Mail enabled security", odataError);
                    default:
                        throw;
                }
            }
        }


        /// <summary>
        /// Same as the overload above, but it targets the calendar given by CalendarID, with the
        /// same 404 and 500 handling.
        /// </summary>
        public async Task<CalendarPermission> SetPermission(string UserID, string CalendarID, CalendarPermission calendarPermission)
        {
            if (UserID is null)
            {
                throw new ArgumentNullException(nameof(UserID), "Cannot be null");
            }
            if (CalendarID is null)
            {
                throw new ArgumentNullException(nameof(CalendarID), "Cannot be null");
            }
            if (calendarPermission is null)
            {
                throw new ArgumentNullException(nameof(calendarPermission), "Cannot be null");
            }

            try
            {
                return await graphClient.Users[UserID].Calendars[CalendarID].CalendarPermissions.PostAsync(calendarPermission);
            }
            catch (ODataError odataError)
            {
                switch ((int)odataError.ResponseStatusCode)
                {
                    case 404:
                        if (odataError.Error.Code == "ResourceNotFound")
                        {
                            throw new UMSException(UMSExceptionCode.NotFound);
                        }
                        throw;
                    case 500:
                        throw new Exception("If using a group as a permission then this group must be Mail enabled security", odataError);
                    default:
                        throw;
                }

            }
        }

    }
}
