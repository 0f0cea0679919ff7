/*
 * Wraps Microsoft Graph education-class, group and team calls and turns selected ODataError
 * responses into UMSException codes, so callers get one set of failures whatever endpoint
 * answered. Every method goes through the graphClient set by the constructor; no other state is
 * kept between calls. Several methods fall back to GetEducationClassAsync, either to fetch an
 * existing class after a create conflict or to probe whether a class exists before choosing an
 * error. Membership work follows an order: a person is first added as a member, and a teacher is
 * then also added to the class teachers list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Threading.Tasks;
using Microsoft.Graph;
using Microsoft.Graph.Education.Classes.Item;
using Microsoft.Graph.Models;
using Microsoft.Graph.Models.ODataErrors;
using Microsoft.Identity.Client;
using UMS;

namespace Graph.API
{
    public class EducationClasses : CommonGraphFunctions
    {
        /// <summary>
        /// Stores the client in graphClient, which every method in this class uses for its
        /// requests.
        /// </summary>
        public EducationClasses(Microsoft.Graph.GraphServiceClient graphClient)
        {
            this.graphClient = graphClient;
        }

        #region Batch
        public async Task<List<EducationClass>> GetEducationClassesAsync()
        {

            List<EducationClass> EducationClasses = new List<EducationClass>();


            // Only Id and DisplayName are selected, so every other property on the returned
            // classes is left unset.
            var response = await graphClient.Education.Classes.GetAsync(r => r.QueryParameters.Select = new string[] {"Id","DisplayName"});

            // The page iterator follows the collection's next-page links and passes each class to
            // the callback; returning true keeps it going until the last page.
            await PageIterator<EducationClass, EducationClassCollectionResponse>
                    .CreatePageIterator(graphClient, response, (m) =>
                    {
                        EducationClasses.Add(m);
                        return true;
                    })
                    .IterateAsync();

            return EducationClasses;
        }

        public async Task<EducationClass> CreateEducationClassAsync(EducationClass EducationClass)
        {
            // After this guard, a 400 whose details mark an object conflict is treated as "already
            // created", and the existing class is returned instead of failing.
            if (EducationClass == null) throw new ArgumentNullException(paramName: "EducationClass", message: "Cannot be null");

            EducationClass newEducationClass;
            try
            {
                newEducationClass = await graphClient.Education.Classes.PostAsync(EducationClass);
            }
            catch (ODataError ex)
            {
                switch (ex.ResponseStatusCode)
                {
                    case 400:
                        if (ex.IsErrorDetails(ErrorCodesDetails.ObjectConflict))
                        {
                            // The existing class is looked up by MailNickname. If that is null or
                            // whitespace, GetEducationClassAsync throws its plain Exception
                            // instead of returning a class.
                            newEducationClass = await GetEducationClassAsync(null, EducationClass.MailNickname);
                            break;
                        }
                        throw;
                    default:
                        throw;
                }
            }

            return newEducationClass;
        }

        public async Task<Team> AddEducationClassToGroupClassAsync(string EducationClassID)
        {
            if (EducationClassID == null) throw new ArgumentNullException(paramName: "EducationClassID", message: "Cannot be null");

            try
            {
                // PUT of an empty Team creates a team on the group that has the class ID; the 403,
                // 404 and 400/conflict branches below turn known failures into UMS codes.
                return await graphClient.Groups[EducationClassID].Team.PutAsync(new Team());
            }
            catch (ODataError ex)
            {
                switch (ex.ResponseStatusCode)
                {
                    case 403://Forbidden : No teams licens for owner
                        // Only a 403 whose message mentions the missing EDU license becomes
                        // UserDoesNotHaveTeamsLicens; any other 403 is rethrown unchanged.
                        if (ex.Error.Message.Contains("missing EDU license"))
                        {
                            throw new UMSException(message: "One or more owners on the site does not have a Teams licens", inner: ex, uMSExceptionCode: UMSExceptionCode.UserDoesNotHaveTeamsLicens);
                        }
                        else
                        {
                            throw;
                        }


                    case 404://NotFound 
                        throw new UMSException(uMSExceptionCode: UMSExceptionCode.SchoolClassNotFound);

                    // Case 400 falls into default, so every status other than 403 and 404 is
                    // sorted by the error code and message checks below.
                    case 400: //Bad request :The security groups are not compatible with Teams
                    default:

                       if (ex.IsError(ErrorCodes.BadRequest))
                        {
                            if (ex.Error.Message.Contains("Team owner not found for group", StringComparison.OrdinalIgnoreCase))
                            {
                                throw new UMSException(uMSExceptionCode: UMSExceptionCode.TeamOwnerNotFoundForGroup);
                            }
                        }

                        else if (ex.IsError(ErrorCodes.Conflict))
                        {
                            if (ex.Error.Message.Contains("Team already exists", StringComparison.OrdinalIgnoreCase))
                            {
                                // A conflict saying the team already exists returns that team, so
                                // calling this twice on one class gives the same result instead of
                                // an error.
                                return await graphClient.Groups[EducationClassID].Team.GetAsync();
                            }
                        }
                        
                        // Reached for a bad request or conflict with a different message, and for
                        // any other code.
                        throw;
                }

            }

        }

        public async Task<Team> GetEducationClassOnGroupClassAsync(string EducationClassID)
        {
            if (EducationClassID == null) throw new ArgumentNullException(paramName: "EducationClassID", message: "Cannot be null");

            try
            {
                // Reads the team on the class group; a 404 here may mean either that the group is
                // missing or that it has no team, so the group itself is probed next.
                return await graphClient.Groups[EducationClassID].Team.GetAsync();
            }
            catch (ODataError ex)
            {
                if (ex.ResponseStatusCode == 404)
                {



                    try
                    {
                        // If this probe succeeds, or fails with anything other than a 404
                        // ODataError, control reaches the NoTeamAddedToThisGroupClass throw below.
                        await graphClient.Groups[EducationClassID].GetAsync();
                    }
                    catch (ODataError orHO)
                    {
                        if (orHO.ResponseStatusCode == 404)
                        {
                            // Group missing too, so the class itself is reported as not found
                            // rather than just lacking a team.
                            throw new UMSException(uMSExceptionCode: UMSExceptionCode.SchoolClassNotFound);
                        }
                    }

                    throw new UMSException(message: "No Team is added to group.", inner: ex, uMSExceptionCode: UMSExceptionCode.NoTeamAddedToThisGroupClass);
                }

                else if (ex.IsError(ErrorCodes.BadRequest))
                {
                    if (ex.Error.Message.Contains("Team owner not found for group", StringComparison.OrdinalIgnoreCase))
                    {
                        throw new UMSException(uMSExceptionCode: UMSExceptionCode.TeamOwnerNotFoundForGroup);
                    }
                }

                else if (ex.IsError(ErrorCodes.Conflict))
                {
                    // Same handling as in AddEducationClassToGroupClassAsync: on this message the
                    // existing team is read again and returned.
                    if (ex.Error.Message.Contains("Team already exists", StringComparison.OrdinalIgnoreCase))
                    {
                        return await graphClient.Groups[EducationClassID].Team.GetAsync();
                    }
                }

                throw;

            }

        }

        public async Task UpdateEducationClassAsync(EducationClass EducationClass)
        {
            if (EducationClass == null) throw new ArgumentNullException(paramName: "EducationClass", message: "Cannot be null");
            // The Id is required because it picks the URL segment of the PATCH request.
            if (string.IsNullOrWhiteSpace(EducationClass.Id)) throw new ArgumentNullException(paramName: "Id", message: "Cannot be null");

            try
            {
                var ID = EducationClass.Id;
                // The key already travels in the URL, so it is cleared from the object sent as the
                // body. The finally restores it, so the caller's object keeps its Id whether the
                // PATCH succeeds or throws.
                EducationClass.Id = null;

                try { await graphClient.Education.Classes[ID].PatchAsync(EducationClass); }
                finally { EducationClass.Id = ID; }
            }
            catch (ODataError ex)
            {
                switch (ex.ResponseStatusCode)
                {
                    // A 400 and a 404 are both reported as SchoolClassNotFound, so callers cannot
                    // tell a rejected change from a wrong id.
                    case 400://Bad request : Cannot change school class
                    case 404://NotFound : Wrong id
                        throw new UMSException(uMSExceptionCode: UMSExceptionCode.SchoolClassNotFound);

                    default:
                        throw;
                }

            }
        }

        public async Task ActivateEducationClassAsync(string EducationClassID)
        {
            if (string.IsNullOrWhiteSpace(EducationClassID)) throw new ArgumentNullException(paramName: "EducationClassID", message: "Cannot be null");



            // The setting goes through AdditionalData with the string value "false", not a typed
            // property; the same object is reused for the single retry below.
            Team teamUpdate = new Team()
            {
                AdditionalData = new Dictionary<string, object>()
                {
                    {"IsMembershipLimitedToOwners", "false" },

                }
            };

            try
            {
                await graphClient.Teams[EducationClassID].PatchAsync(teamUpdate);
            }
            catch (ODataError ex)
            {
                switch (ex.ResponseStatusCode)
                {
                    case 404://NotFound : Wrong id
                        throw new UMSException(uMSExceptionCode: UMSExceptionCode.SchoolClassNotFound);

                    // Case 502 falls into default, so each non-404 error goes through the
                    // BadGateway and NotUpdated checks in turn.
                    case 502: //BadGateway
                    default:
                        if (ex.IsError(ErrorCodes.BadGateway))
                        {
                            if (ex.Error.Message.Contains("Failed to execute backend request", StringComparison.OrdinalIgnoreCase))
                            {
                                // A 502 with "Failed to execute backend request" is retried
                                // exactly once. A second failure with the same code and message
                                // becomes FailedToExecuteBackendRequest, and any other retry
                                // failure is rethrown as it is.
                                try
                                {
                                    await graphClient.Teams[EducationClassID].PatchAsync(teamUpdate);
                                    return;
                                }
                                catch (ODataError ex1)
                                {
                                    if (ex1.IsError(ErrorCodes.BadGateway))
                                    {
                                        if (ex1.Error.Message.Contains("Failed to execute backend request", StringComparison.OrdinalIgnoreCase))
                                        {
                                            throw new UMSException(uMSExceptionCode: UMSExceptionCode.FailedToExecuteBackendRequest);
                                        }
                                    }
                                    throw;
                                }

                            }
                        }

                       // Also reached by a 502 whose message differs from the backend text; a
                       // NotUpdated error with "Record was not updated" maps to the same UMS code
                       // as the failed backend request.
                       if (ex.IsError(ErrorCodes.NotUpdated))
                        {
                            if (ex.Error.Message.Contains("Record was not updated", StringComparison.OrdinalIgnoreCase))
                            {
                                throw new UMSException(uMSExceptionCode: UMSExceptionCode.FailedToExecuteBackendRequest);
                            }
                        }

                        throw;
                }

            }
        }

        /// <summary>
        /// Looks a class up by the first non-blank key in the order id, mailNickname, ExternalId;
        /// the other keys are then ignored. A null properties list leaves Select unset. Every
        /// not-found outcome becomes SchoolClassNotFound, which other methods rely on when they
        /// probe whether a class exists.
        /// </summary>
        public async Task<EducationClass> GetEducationClassAsync(string id = null, string mailNickname = null,string ExternalId=null, List<string> properties = null)
        {
            if (string.IsNullOrWhiteSpace(id)&& string.IsNullOrWhiteSpace(mailNickname)&& string.IsNullOrWhiteSpace(ExternalId))
            {
                // A plain Exception, not ArgumentNullException or UMSException, so callers
                // catching UMSException will not catch this case.
                throw new Exception("ID, mailNickname and ExternalId cannot all be null");
            }

            EducationClass SchoolClass = null;

            if (!string.IsNullOrWhiteSpace(id))
            {
                try
                {
                    SchoolClass = await graphClient.Education.Classes[id].GetAsync(r => r.QueryParameters.Select = properties?.ToArray());
                }
                catch (ODataError ex)
                {
                    switch (ex.ResponseStatusCode)
                    {
                        case 404://NotFound : Wrong id
                            throw new UMSException(uMSExceptionCode: UMSExceptionCode.SchoolClassNotFound);

                        default:
                            throw;
                    }

                }

            }
            else if (!string.IsNullOrWhiteSpace(mailNickname))
            {
                var SchoolClasses = await graphClient.Education.Classes.GetAsync(r =>
                {
                  // Single quotes are doubled to escape the OData string literal; for example
                  // O'Neil becomes the filter value 'O''Neil'.
                  r.QueryParameters.Filter = $"mailnickname eq '{mailNickname.Replace("'", "''")}'";
                  r.QueryParameters.Select = properties?.ToArray();        
                });


                // Null and empty results are treated alike, as a missing class.
                if (SchoolClasses == null || SchoolClasses.Value.Count == 0) {
                  throw new UMSException(uMSExceptionCode: UMSExceptionCode.SchoolClassNotFound);
                }

                // A null MailNickname is accepted as a match, which covers a properties list that
                // does not select that field. Otherwise the first class whose nickname equals the
                // input, ignoring case, is taken.
                SchoolClass = SchoolClasses.Value.FirstOrDefault(x => x.MailNickname == null || x.MailNickname.Equals(mailNickname, StringComparison.OrdinalIgnoreCase));
                if (SchoolClass == null) {
                  throw new UMSException(uMSExceptionCode: UMSExceptionCode.SchoolClassNotFound);
                }

            }
            else if (!string.IsNullOrWhiteSpace(ExternalId))
            {

                var SchoolClasses = await graphClient.Education.Classes.GetAsync(r =>
                {
                  // Same quote escaping as the mailNickname filter, applied to ExternalId.
                  r.QueryParameters.Filter = $"ExternalId eq '{ExternalId.Replace("'", "''")}'";
                  r.QueryParameters.Select = properties?.ToArray();        
                });


                if (SchoolClasses == null || SchoolClasses.Value.Count == 0) {
                throw new UMSException(uMSExceptionCode: UMSExceptionCode.SchoolClassNotFound);
              }
                // Same pick rule as for mailNickname: a null ExternalId, or a match ignoring case;
                // the first such class wins.
                SchoolClass = SchoolClasses.Value.FirstOrDefault(x => x.ExternalId == null || x.ExternalId.Equals(ExternalId, StringComparison.OrdinalIgnoreCase));
                if (SchoolClass == null) {
                  throw new UMSException(uMSExceptionCode: UMSExceptionCode.SchoolClassNotFound);
                }
            }


            return SchoolClass;
        }

        public async Task DeleteEducationClassAsync(string id)
        {
            if (string.IsNullOrWhiteSpace(id)) throw new ArgumentNullException(paramName: "id", message: "Cannot be null");


            try
            {
                await graphClient.Education.Classes[id].DeleteAsync();
            }
            catch (ODataError ex)
            {
                // A 404 counts as success, so deleting an already deleted or never created class
                // does not throw.
                if (ex.ResponseStatusCode == 404)
                {
                    //Not found: Already deleted
                    return;
                }

                throw;

            }
        }

        /// <summary>
        /// Adds a person as a member and, for a teacher, also to the class teachers list.
        /// TeamExists picks which endpoint takes the member reference.
        /// </summary>
        public async Task AddPersonToEducationClassAsync(string EducationClassID, string UserID, bool TeamExists, EducationUserRole role)
        {
            if (string.IsNullOrWhiteSpace(EducationClassID)) throw new ArgumentNullException(paramName: "EducationClassID", message: "Cannot be null");
            if (string.IsNullOrWhiteSpace(UserID)) throw new ArgumentNullException(paramName: "UserID", message: "Cannot be null");



            try
            {
            //if there is no team it does not count as an member. Must be added as an owner
            if (role == EducationUserRole.Student && TeamExists ||TeamExists)
            {
                // With a team, the member is added through the education class with an
                // education/users reference URL.
                ReferenceCreate r = new ReferenceCreate
                {

                    OdataId = ($"{Common.GetBaseURL(graphClient)}/education/users/{UserID}")
                };
                await  graphClient.Education.Classes[EducationClassID].Members.Ref.PostAsync(r);
            }
            else
            {
                  // Without a team, the user is added to the group's members with a plain users
                  // reference URL.
                  ReferenceCreate r = new ReferenceCreate
            {

                OdataId = ($"{Common.GetBaseURL(graphClient)}/users/{UserID}")
            };
   
              await graphClient.Groups[EducationClassID].Members.Ref.PostAsync(r);

            }

            }
            catch (ODataError ex)
            {
                switch (ex.ResponseStatusCode)
                {
                    // AlreadyExists ends the call for a student. For a teacher it breaks out so
                    // the teachers step below still runs; any other 400 is rethrown.
                    case 400:
                       if (ex.IsError(ErrorCodes.AlreadyExists))
                        {
                            if (role == EducationUserRole.Student)
                            {
                                return;
                            }
                        }
                        else{
                            throw; ;
                        }


                        break;
                    case 404:
                        // The class ID is checked before the user ID. GetEducationClassAsync
                        // throws SchoolClassNotFound if the class is gone, so PersonNotFound is
                        // only thrown when the class exists.
                        if (ex.Error.Message.Contains(EducationClassID, StringComparison.OrdinalIgnoreCase))
                        {
                            await GetEducationClassAsync(EducationClassID);//Make a test to see if group exists... wierd Graph behaviours

                            throw new UMSException(uMSExceptionCode: UMSExceptionCode.PersonNotFound);
                        }
                        else if (ex.Error.Message.Contains(UserID, StringComparison.OrdinalIgnoreCase))
                        {
                            // The 404 names the user, not the class, so the person is reported
                            // missing without a class probe.
                            throw new UMSException(uMSExceptionCode: UMSExceptionCode.PersonNotFound);
                        }

                        throw;

                    default:
                        throw;
                }


            }


            // Runs only after the member step succeeded, or after it hit AlreadyExists for a
            // teacher; both give the teacher membership and teacher status.
            if (role == EducationUserRole.Teacher)
            {
                ReferenceCreate r = new ReferenceCreate
                {

                    OdataId = ($"{Common.GetBaseURL(graphClient)}/education/users/{UserID}")
                };

                try
                {
                    await graphClient.Education.Classes[EducationClassID].Teachers.Ref.PostAsync(r);
                }
                catch (ODataError ex)
                {
                    switch (ex.ResponseStatusCode)
                    {
                        case 400:
                       // The teacher is already on the teachers list, so the call ends without an
                       // error.
                       if (ex.IsError(ErrorCodes.AlreadyExists))
                            {
                                return;
                            }

                            throw;

                        case 404:
                            // Same 404 order as the member step: the class ID first, with a probe,
                            // then the user ID.
                            if (ex.Error.Message.Contains(EducationClassID, StringComparison.OrdinalIgnoreCase))
                            {
                                await GetEducationClassAsync(EducationClassID);//Make a test to see if group exists... wierd Graph behaviours

                                throw new UMSException(uMSExceptionCode: UMSExceptionCode.PersonNotFound);
                            }
                            else if (ex.Error.Message.Contains(UserID, StringComparison.OrdinalIgnoreCase))
                            {
                                throw new UMSException(uMSExceptionCode: UMSExceptionCode.PersonNotFound);
                            }

                            throw;

                        default:
                            throw;
                    }



                }


            }

        }

        /// <summary>
        /// Role picks which reference is deleted. A role other than Student or Teacher throws
        /// ArgumentException, which is not an ODataError and so passes through the catch below.
        /// </summary>
        public async Task RemovePersonFromEducationClassAsync(string EducationClassID, string UserID, EducationUserRole role)
        {
            if (string.IsNullOrWhiteSpace(EducationClassID)) throw new ArgumentNullException(paramName: "EducationClassID", message: "Cannot be null");
            if (string.IsNullOrWhiteSpace(UserID)) throw new ArgumentNullException(paramName: "UserID", message: "Cannot be null");

            try
            {
                switch (role)
                {
                    case EducationUserRole.Student:
                        await graphClient.Education.Classes[EducationClassID].Members[UserID].Ref.DeleteAsync();
                        break;
                    case EducationUserRole.Teacher:
                        await graphClient.Education.Classes[EducationClassID].Teachers[UserID].Ref.DeleteAsync();
                        break;
                    default:
                        throw new ArgumentException($"Role not support by UMS. Role = {role.ToString()}");
                }


            }
            catch (ODataError ex)
            {
                switch (ex.ResponseStatusCode)
                {
                    case 404:
                        // A 404 naming either the class or the user is taken as "nothing to
                        // remove" and returns quietly; any other 404 is rethrown.
                        if (ex.Error.Message.Contains(EducationClassID, StringComparison.OrdinalIgnoreCase))
                        {
                            return;
                        }
                        else if (ex.Error.Message.Contains(UserID, StringComparison.OrdinalIgnoreCase))
                        {
                            return;
                        }

                        throw;

                    default:
                        throw;
                }

            }
        }

        /// <summary>
        /// Removes the user from both members and teachers in one batch, so the caller does not
        /// need to know the role.
        /// </summary>
        public async Task RemovePersonFromEducationClassAsync(string EducationClassID, string UserID)
        {
            if (string.IsNullOrWhiteSpace(EducationClassID)) throw new ArgumentNullException(paramName: "EducationClassID", message: "Cannot be null");
            if (string.IsNullOrWhiteSpace(UserID)) throw new ArgumentNullException(paramName: "UserID", message: "Cannot be null");


            // The collection is created with a limit of 20 steps per batch; the two steps here fit
            // in a single batch.
            BatchRequestContentCollection requestContent = new BatchRequestContentCollection(graphClient, 20);


    
           // The returned step id is kept so this step's response can be read back from the batch
           // result.
           string Member = requestContent.AddBatchRequestStep(new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Delete, graphClient.Education.Classes[EducationClassID].Members[UserID].Ref.ToDeleteRequestInformation().URI.AbsoluteUri));


            string Owner = requestContent.AddBatchRequestStep(new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Delete, graphClient.Education.Classes[EducationClassID].Teachers[UserID].Ref.ToDeleteRequestInformation().URI.AbsoluteUri));






            // The batch POST itself may succeed while single steps fail; each step's status is
            // read from the returned content below.
            var returnedResponse = await graphClient.Batch.PostAsync(requestContent);

            // Errors are handled only when neither step returned 2xx. For example, member 204 with
            // teacher 404 counts as success, while member 404 with teacher 404 goes on to the
            // checks below.
            if (!(await returnedResponse.GetResponsesStatusCodesAsync()).Any(x => (int)x.Value >= 200 && (int)x.Value <= 299))
            {
                var MemberResponse = await returnedResponse.GetResponseByIdAsync(Member);
                var MemberResponseStr=await MemberResponse.Content.ReadAsStringAsync();

 
                var OwnerResponse = await returnedResponse.GetResponseByIdAsync(Owner);
                var OwnerResponseStr=await OwnerResponse.Content.ReadAsStringAsync();



                // The key of each pair holds the response body text and the value holds the
                // response, so the status and body of each step can be read together.
                var DictionaryD = new Dictionary<string, KeyValuePair<string, System.Net.Http.HttpResponseMessage>>()
                {
                    {"Member",new KeyValuePair<string, System.Net.Http.HttpResponseMessage>(MemberResponseStr,MemberResponse) },
                     {"Owner",new KeyValuePair<string, System.Net.Http.HttpResponseMessage>(OwnerResponseStr,OwnerResponse) }

                };


                foreach (var aaa in DictionaryD)
                {
                    // The first 404 probes the class. A missing class throws SchoolClassNotFound
                    // from GetEducationClassAsync; otherwise the user is taken as already removed
                    // and the method returns.
                    if (aaa.Value.Value.StatusCode== System.Net.HttpStatusCode.NotFound)
                    {

                        await GetEducationClassAsync(EducationClassID);

                        return;
                    }

                }

                    // No step returned 404, so the distinct bodies of the non-2xx responses are
                    // joined with newlines into one HttpRequestException; for example, two
                    // identical 400 bodies give one line.
                    throw new System.Net.Http.HttpRequestException(string.Join(Environment.NewLine, DictionaryD.Where(x => (int)x.Value.Value.StatusCode < 200 || (int)x.Value.Value.StatusCode > 299).Select(x => x.Value.Key).Distinct().ToList()));
            }





        }

        #endregion





    }
}
