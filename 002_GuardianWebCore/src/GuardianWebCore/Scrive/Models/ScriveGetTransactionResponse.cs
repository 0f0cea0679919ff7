/*
 * Shape of a transaction as returned by Scrive's get-transaction call and deserialized by
 * ScriveService with its camelCase options. Enum fields are read as member names through
 * JsonStringEnumConverter. GetMitIDFromTransaction walks ProviderInfo.DkMitID.CompletionData to
 * reach the identified person's data.
 */
using System.Text.Json.Serialization;

namespace GuardianWebCore.Scrive.Models
{
    public class ScriveGetTransactionResponse
    {
        public Guid Id { get; set; }

        public string Method { get; set; }

        [JsonConverter(typeof(JsonStringEnumConverter))]
        public Provider Provider { get; set; }

        public TransactionProviderInfo ProviderInfo { get; set; }


        [JsonConverter(typeof(JsonStringEnumConverter))]
        public Status Status { get; set; }

        /// <summary>
        /// The camelCase policy leaves lower-case names such as redirectUrl unchanged, so they map
        /// to the same JSON names the Pascal-case properties would.
        /// </summary>
        public string redirectUrl { get; set; }

        public Providerparameters providerParameters { get; set; }

    }
    public class TransactionProviderInfo
    {
        public TransactionProviderInfoDkMitID DkMitID { get; set; }
    }

    public class TransactionProviderInfoDkMitID
    {
        public string authUrl { get; set; }

        /// <summary>
        /// Nullable, so an absent or null errorData stays null instead of taking the enum's default
        /// member.
        /// </summary>
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public MitIDErrorData? errorData { get; set; }
        public Uiclientinitdata uiClientInitData { get; set; }

        /// <summary>
        /// Stays null until the JSON carries completion data, and GetMitIDFromTransaction treats
        /// null as no result.
        /// </summary>
        public TransactionMitIdCompletionData CompletionData { get; set; }
    }

    public class TransactionMitIdCompletionData
    {
        public string Cpr { get; set; }
        public string DateOfBirth { get; set; }
        public string Ial { get; set; }
        public string IdentityName { get; set; }
        public Guid UserId { get; set; }

    }

    public class Uiclientinitdata
    {
        public string algorithm { get; set; }
        public string aux { get; set; }
        public string checksum { get; set; }
        public string coreClientUrl { get; set; }
    }

    public class Providerparameters
    {
        public Auth auth { get; set; }
    }

    public class Auth
    {
        public DkmitidproviderParameters dkMitID { get; set; }
    }

    public class DkmitidproviderParameters
    {
        public string action { get; set; }
        public string cpr { get; set; }
        public bool employeeLogin { get; set; }
        public string language { get; set; }
        public string level { get; set; }
        public string referenceText { get; set; }
        public bool requestCPR { get; set; }
    }
}
