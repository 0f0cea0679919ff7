/*
 * Looks up a single education school in Microsoft Graph, either directly by its id or by filtering
 * the schools collection on its external id. Graph's not-found outcomes become a UMSException with
 * SchoolNotFound, while other OData errors are rethrown.
 */
using Microsoft.Graph;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using Microsoft.Graph.Education.Schools;
using Microsoft.Graph.Models;
using Microsoft.Graph.Models.ODataErrors;
using UMS;

namespace Graph.API
{
    public class EducationSchools : CommonGraphFunctions
    {
        public EducationSchools(GraphServiceClient graphClient)
        {
            this.graphClient = graphClient;
        }
        public async Task<EducationSchool> GetSchools(string? id = null, string? ExternalId = null, List<string>? properties = null)
        {
            if (String.IsNullOrWhiteSpace(id) && String.IsNullOrWhiteSpace(ExternalId)) throw new Exception("ID and ExternalId cannot both be null");
            EducationSchool? School = null;
            // A non-blank id wins: when both keys are given, ExternalId is ignored.
            if (!String.IsNullOrWhiteSpace(id))
            {
                try
                {
                    School = await graphClient.Education.Schools[id].GetAsync((r) =>
                    {
                        // A null properties list leaves Select unset, so Graph returns its default
                        // property set.
                        r.QueryParameters.Select = properties?.ToArray();
                    }, CancellationToken.None);
                }
                catch (ODataError ex)
                {
                    if (ex.ResponseStatusCode == 404) throw new UMSException(UMSExceptionCode.SchoolNotFound);
                    else throw;
                }
            }
            else
            {
                EducationSchoolCollectionResponse? collection = await graphClient.Education.Schools.GetAsync((r) =>
                {
                    // Single quotes are doubled for the OData string literal, so O'Neil is sent as
                    // 'O''Neil'.
                    r.QueryParameters.Filter = $"ExternalId eq '{ExternalId?.Replace("'", "''")}'";
                    r.QueryParameters.Select = properties?.ToArray();
                    r.QueryParameters.Count = true;
                }, CancellationToken.None);
                if (collection == null || collection.OdataCount == 0) throw new UMSException(UMSExceptionCode.SchoolNotFound);
                // The server filter is followed by an exact, case-insensitive match on ExternalId,
                // and the first such school is returned.
                School = collection.Value!.FirstOrDefault(x => x.ExternalId!.Equals(ExternalId, StringComparison.OrdinalIgnoreCase));
                if (School == null) throw new UMSException(UMSExceptionCode.SchoolNotFound);
            }
            return School;
        }
    }
}
