/*
 * Types for starting a Scrive transaction. ScriveService.CreateTransaction copies the caller-side
 * CreateTransactionOptions into a NewTransactionRequest tree, serializes that tree as the request
 * body, and receives a NewTransaction holding the id and access URL. Only the request tree is
 * sent, so only its enums carry JsonStringEnumConverter and are written as member names.
 */
using System.Text.Json.Serialization;
using UMS.Common;

namespace GuardianWebCore.Scrive.Models
{
    /// <summary>
    /// Provider must be dkMitID; CreateTransaction throws NotImplementedException for any other
    /// value before sending anything.
    /// </summary>
    public class CreateTransactionOptions
    {
        public string ReturnUrl { get; set; }

        public Provider Provider { get; set; }

        public MitIDLevel MitIdAssuranceLevel { get; set; }

        public MitIdLanguage Language { get; set; }

        public string ReferenceText { get; set; }

        public bool RequestCPR { get; set; }

        public bool EmployeeLogin { get; set; }
    }

    public class NewTransaction
    {
        public Guid Id { get; set; }
        /// <summary>
        /// Filled from the "accessUrl" field of the reply under the camelCase policy.
        /// </summary>
        public string AccessUrl { get; set; }
    }

    public class NewTransactionRequest
    {
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public Method Method { get; set; }

        [JsonConverter(typeof(JsonStringEnumConverter))]
        public Provider Provider { get; set; }

        public NewTransactionProviderParameters ProviderParameters { get; set; }

        public string RedirectUrl { get; set; }

    }
    public class NewTransactionProviderParameters
    {
        public NewTransactionAuthParameters Auth { get; set; }
    }
    public class NewTransactionAuthParameters
    {
        public NewTransactionDkMitIDParameters DkMitID { get; set; }
    }

    public class NewTransactionDkMitIDParameters
    {
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public MitIDAction Action { get; set; }

        [JsonConverter(typeof(JsonStringEnumConverter))]
        public MitIdLanguage Language { get; set; }

        [JsonConverter(typeof(JsonStringEnumConverter))]
        public MitIDLevel Level { get; set; }

        public string ReferenceText { get; set; }

        public bool RequestCPR { get; set; }

        public bool EmployeeLogin { get; set; }
    }
}
