/*
 * Wraps the Scrive eID HTTP API for MitID log-on: it creates transactions, reads them back and
 * checks a CPR number against a transaction. Every call builds an HttpRequestMessage and passes it
 * to ExecuteAndHandleRequest. That method sends it through ExecuteRequest, lets HandleException
 * turn error statuses into UMSException, and deserializes the body with the shared camelCase
 * options. StartMitIDTransaction creates a transaction and then records it in
 * Settings.ScriveTransactionsService_RequestList.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using GuardianWebCore.Scrive.Models;
using Microsoft.AspNetCore.Http;
using UMS;
using UMS.Common;

namespace GuardianWebCore.Scrive
{
    public class ScriveService
    {
        private readonly string BaseUrl;

        private readonly HttpClient Client = new();

        /// <summary>
        /// Enviroment 0 selects the production host and any other value the test host. The bearer
        /// token is set once on the client's default headers and sent with every request.
        /// </summary>
        public ScriveService(int Enviroment, string Token)
        {
            if (Enviroment == 0)
            {
                BaseUrl = "https://eid.scrive.com";
            }
            else
            {
                BaseUrl = "https://testbed-eid.scrive.com";
            }
            // SCRIVE_BASE_URL, when set, points the service at another address (the stand-in in stubs/Scrive).
            BaseUrl = Environment.GetEnvironmentVariable("SCRIVE_BASE_URL") ?? BaseUrl;

            Client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Token);
        }
        /// <summary>
        /// Converts transport failures into UMSException. HttpRequestException and other errors
        /// become SCRIVE_Communication_Error, while TaskCanceledException, which HttpClient raises
        /// on timeout, becomes ClaimsWeb_AsyncTimeout. HTTP error statuses are not exceptions here;
        /// they are returned to the caller for HandleException.
        /// </summary>
        private async Task<HttpResponseMessage> ExecuteRequest(HttpRequestMessage request)
        {
            try
            {
                HttpResponseMessage result = await Client.SendAsync(request);
                return result;


            }

            catch (HttpRequestException httpRequestException)
            {
                throw new UMSException(httpRequestException.Message, UMSExceptionCode.SCRIVE_Communication_Error);
            }

            catch (TaskCanceledException taskCanceledException)
            {
                throw new UMSException(taskCanceledException.Message, UMSExceptionCode.ClaimsWeb_AsyncTimeout);
            }

            catch (Exception exception)
            {
                throw new UMSException(exception.Message, UMSExceptionCode.SCRIVE_Communication_Error);
            }

        }
        private async Task<T> ExecuteAndHandleRequest<T>(HttpRequestMessage request)
        {
            var response = await ExecuteRequest(request);
            // The body is read before the status check so that a 400 reply can put the server's
            // text into the exception message.
            string responseString = await response.Content.ReadAsStringAsync();

            HandleException(response, responseString);
            // An empty or whitespace body returns default, which is null for the reference types
            // used here.
            if (string.IsNullOrWhiteSpace(responseString))
                                    return default;


            var result = JsonSerializer.Deserialize<T>(responseString, JsonSerializerOptions);

            return result;
        }

        /// <summary>
        /// Returns quietly on a success status. A 401 throws SCRIVE_Unathorized, and a 400 throws
        /// with the response body as the message. For other statuses the reason phrase is tried as
        /// a UMSExceptionCode name, with UNCLASSIFIED_ERROR as the fallback: a 404 with "Not Found"
        /// throws UNCLASSIFIED_ERROR with message "Not Found". A failing status with an empty
        /// reason phrase throws nothing, and the caller goes on to parse the body.
        /// </summary>
        private static void HandleException(HttpResponseMessage message, string response)
        {
            if (message.IsSuccessStatusCode)
            {
                return;
            }


            if (message.StatusCode == HttpStatusCode.Unauthorized)
            {
                throw new UMSException(UMSExceptionCode.SCRIVE_Unathorized);
            }

            if (message.StatusCode == HttpStatusCode.BadRequest)
            {
                throw new UMSException(response, UMSExceptionCode.UNCLASSIFIED_ERROR);

            }

            if (!string.IsNullOrWhiteSpace(message.ReasonPhrase))
            {
                UMSExceptionCode code = UMSExceptionCode.UNCLASSIFIED_ERROR;
                if (Enum.TryParse(message.ReasonPhrase, out UMSExceptionCode result))
                {
                    code = result;
                }

                throw new UMSException(message.ReasonPhrase, code);
            }

        }
        /// <summary>
        /// Builds the MitID log-on auth request from the options and posts it to the
        /// new-transaction endpoint. Any provider other than dkMitID throws before a request is
        /// made.
        /// </summary>
        public async Task<NewTransaction> CreateTransaction(CreateTransactionOptions options)
        {
            if (options.Provider != Provider.dkMitID)
            {
                throw new NotImplementedException($"Parameters not implemented for provider {options.Provider}");
            }

            NewTransactionRequest request = new()
            {
                Method = Method.auth,
                Provider = options.Provider,
                RedirectUrl = options.ReturnUrl,

                ProviderParameters = new NewTransactionProviderParameters() { Auth = new NewTransactionAuthParameters() },
            };

            if (options.Provider == Provider.dkMitID)
            {
                // Action is always LogOn; the remaining MitID fields are copied unchanged from the
                // options.
                request.ProviderParameters.Auth.DkMitID = new NewTransactionDkMitIDParameters()
                {
                    Action = MitIDAction.LogOn,
                    Language = options.Language,
                    Level = options.MitIdAssuranceLevel,
                    ReferenceText = options.ReferenceText,
                    RequestCPR = options.RequestCPR,
                    EmployeeLogin = options.EmployeeLogin,
                };
            }

            // The camelCase policy and string enum converters give the body keys such as "method",
            // "provider", "providerParameters" and "redirectUrl". Enum values are written by
            // member name, e.g. "auth" and "dkMitID".
            string bodyContent = JsonSerializer.Serialize(request, JsonSerializerOptions);

            HttpRequestMessage requestMessage = new()
            {
                Method = HttpMethod.Post,
                RequestUri = new Uri(BaseUrl + "/api/v1/transaction/new"),
                Content = new StringContent(bodyContent, Encoding.UTF8, "application/json")
            };

            NewTransaction result = await ExecuteAndHandleRequest<NewTransaction>(requestMessage);

            return result;
        }

        public async Task<ScriveGetTransactionResponse> GetTransaction(Guid transactionId)
        {
            HttpRequestMessage requestMessage = new()
            {
                Method = HttpMethod.Get,
                RequestUri = new Uri($"{BaseUrl}/api/v1/transaction/{transactionId}")
            };

            var result = await ExecuteAndHandleRequest<ScriveGetTransactionResponse>(requestMessage);
            return result;
        }
        /// <summary>
        /// A lookup with no network call. It returns null when the transaction is not a dkMitID one
        /// or when any link from ProviderInfo to CompletionData is missing.
        /// </summary>
        public static TransactionMitIdCompletionData GetMitIDFromTransaction(ScriveGetTransactionResponse transaction)
        {
            if (transaction.Provider != Provider.dkMitID)
            {
                return null;
            }

            if (transaction.ProviderInfo?.DkMitID?.CompletionData == null)
            {
                return null;
            }

            return transaction.ProviderInfo.DkMitID.CompletionData;
        }

        /// <summary>
        /// Posts the CPR as a "cpr" field to the transaction's CPR match endpoint and returns the
        /// IsMatch flag from the reply.
        /// </summary>
        public async Task<bool> IsCprMatch(Guid transactionId, string cpr)
        {
            string url = $"{BaseUrl}/api/v1/transaction/{transactionId}/dk/cpr-match";

            ScriveCprMatchRequest request = new() { Cpr = cpr, };

            string content = JsonSerializer.Serialize(request, JsonSerializerOptions);


            HttpRequestMessage requestMessage = new()
            {
                Method = HttpMethod.Post,
                RequestUri = new Uri(url),
                Content = new StringContent(content, Encoding.UTF8, "application/json"),
            };

            ScriveCprMatchResponse result = await ExecuteAndHandleRequest<ScriveCprMatchResponse>(requestMessage);

            return result.IsMatch;
        }

        public async Task<NewTransaction> StartMitIDTransaction(UMSPrograms UMSProgram, LanguageCodes LanguageCode, bool EmployeeLogin, HttpContext httpContext)
        {
            MitIdLanguage language;

            // Danish maps to Da and Greenlandic to Kl; every other language code falls back to En.
            switch (LanguageCode)
            {
                case LanguageCodes.Danish:
                    language = MitIdLanguage.Da;
                    break;
                case LanguageCodes.Greenlandic:
                    language = MitIdLanguage.Kl;
                    break;
                default:
                    language = MitIdLanguage.En;
                    break;
            }

            // The return address is built from the current request's scheme, host and path base,
            // so with PathBase "/app" it ends in "/app/Account/ScriveLogin". Assurance level is
            // Low, and RequestCPR is left false.
            var options = new CreateTransactionOptions()
            {
                ReturnUrl = $"{httpContext.Request.Scheme}://{httpContext.Request.Host}{httpContext.Request.PathBase}/Account/ScriveLogin",
                Provider = Provider.dkMitID,
                MitIdAssuranceLevel = MitIDLevel.Low,
                Language = language,
                ReferenceText = Settings.WebSettings[0].DisplayName,
                EmployeeLogin = EmployeeLogin,
            };

            var result = await CreateTransaction(options);
            // Recording needs the id Scrive returned, so it comes after creation; if
            // CreateTransaction throws, nothing is recorded.
            await Settings.ScriveTransactionsService_RequestList.AddRequest(result.Id, UMSProgram, Provider.dkMitID, LanguageCode, EmployeeLogin);
            return result;
        }
        /// <summary>
        /// Shared by every instance for both serializing and deserializing. The camelCase policy
        /// also decides how reply property names are matched when reading.
        /// </summary>
        private static JsonSerializerOptions JsonSerializerOptions { get; set; } = new JsonSerializerOptions()
        {

            WriteIndented = true,
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase
        };
    }
}
