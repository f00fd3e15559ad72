/*
 * Calls two external HTTP APIs. GetVisitorDataAsync fetches a client's visitor data through the
 * named "WelsatixClient" with a company API key header. CreateTaskAsync and
 * GetCustomerByCustomerCode call the OpenApiWelsatixEndpoint with a bearer token from the access
 * token provider and a subscription key header. Each method unwraps the Data of a response
 * envelope and returns null after an unsuccessful response. The settings used are the ones
 * captured when the service was constructed.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using valdaRia.Core.Domain.Helpers;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.Models;
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Delivery.Domain.Interfaces;
using valdaRia.Delivery.Domain.Interfaces.Welsatix;
using valdaRia.Delivery.Domain.ViewModels.Welsatix;
using valdaRia.Domain.Core.Dtos;
using valdaRia.Domain.Core.Interfaces;
using Exceptionless;
using Microsoft.Extensions.Options;
using Newtonsoft.Json.Linq;

namespace valdaRia.Delivery.Application.Services
{
    public class WelsatixService : IWelsatixService
    {
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly AppSettings _appSettings;
        private readonly IOptionsSnapshot<AppSettings> appSettingsOptions;
        private readonly IAccessTokenProvider _accessTokenProvider;
        /// <summary>
        /// This injected client is used by the two token-authenticated calls, while
        /// GetVisitorDataAsync creates its own named client from the factory.
        /// </summary>
        private readonly HttpClient _httpClient;
        private readonly ISystemUser _systemUser;
        private readonly IClientPortalService _clientPortalService;

        private AppSettings AppSettings => appSettingsOptions.Value;

        public WelsatixService(IHttpClientFactory httpClientFactory, IOptions<AppSettings> options, IClientPortalService clientPortalService, IAccessTokenProvider accessTokenProvider, HttpClient httpClient, ISystemUser systemUser)
        {
            _httpClientFactory = httpClientFactory;
            // The settings are read once here, and this instance keeps those values for its whole
            // lifetime.
            _appSettings = options.Value;
            _accessTokenProvider = accessTokenProvider;
            _systemUser = systemUser;
            _clientPortalService = clientPortalService;
            _httpClient = httpClient;
        }

        public async Task<VisitorDataCrispSolrabexDto> GetVisitorDataAsync(int clientId)
        {
            // The "WelsatixClient" named client must already carry a base address, because the url
            // below is relative.
            HttpClient httpClient = _httpClientFactory.CreateClient("WelsatixClient");
            // clientId is inserted as-is; for example, 42 gives "company/client/42/visitor-data".
            string url = $"company/client/{clientId}/visitor-data";

            using var request = new HttpRequestMessage(HttpMethod.Get, url);

            request.Headers.Add("X-API-KEY-COMPANY", _appSettings.WelsatixCompanyApiKey);
            var response = await httpClient.SendAsync(request);

            // On a non-success status the URL is logged and null is returned, without reading the
            // body.
            if (response.IsSuccessStatusCode)
            {
                string responseBody = await response.Content.ReadAsStringAsync();
                // Case-insensitive matching lets camelCase JSON names bind to PascalCase
                // properties.
                JsonSerializerOptions? options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
                ServiceResponseViewModel<VisitorDataCrispSolrabexDto>? result = JsonSerializer.Deserialize<ServiceResponseViewModel<VisitorDataCrispSolrabexDto>>(responseBody, options);

                // A JSON null body or an envelope without data also gives null. Malformed JSON
                // throws JsonException out of this method, because there is no try here.
                return result?.Data;
            }

            Exceptionless.ExceptionlessClient.Default.CreateLog("GetVisitorDataAsync", "Failed to get visitor data " + url, Exceptionless.Logging.LogLevel.Error).AddTags("WelsatixService").Submit();
            return null;
        }


        public async Task<WelsatixCreateTasksResponseDto> CreateTaskAsync(WelsatixCreationTaskDto creationDto, CancellationToken cancellationToken)
        {

            // The token is fetched before the endpoint check, so a blank endpoint still costs a
            // token request before null is returned.
            var token = await _accessTokenProvider.GetAccessToken(cancellationToken);

            if (string.IsNullOrWhiteSpace(_appSettings.OpenApiWelsatixEndpoint))
            {
                return null;
            }

            // The path is appended to the configured endpoint by plain string concatenation, with
            // no slash handling.
            var url = _appSettings.OpenApiWelsatixEndpoint +
                        $"/v1/tasks";

            // The DTO is serialized with Newtonsoft through JObject, so Newtonsoft attributes and
            // naming on it apply, not System.Text.Json ones.
            var stringContent = JObject.FromObject(creationDto).ToString();
            var httpContent = new StringContent(stringContent, Encoding.UTF8, "application/json");

            var request = new HttpRequestMessage(HttpMethod.Post, url)
            {
                Content = httpContent
            };
            request.Headers.Add("Ocp-Apim-Subscription-Key", _appSettings.OcpApimSubscriptionKey);
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token.AccessToken);
            var response = await _httpClient.SendAsync(request, cancellationToken);
            var responseString = await response.Content.ReadAsStringAsync(cancellationToken);
            // Success needs exactly HTTP 200 and a lowercased body that does not contain the text
            // "haserror":true. A body with "hasError":true therefore counts as an error, and other
            // 2xx codes such as 201 count as failure.
            var noErrorInResponse = !responseString.ToLowerInvariant().Contains("\"haserror\":true");

            if (response.StatusCode == HttpStatusCode.OK && noErrorInResponse)
            {
                var jsonObj = JObject.Parse(responseString);
                // The raw response string is serialized again into a JSON string literal before it
                // is attached to the log.
                var logresponse = JsonSerializer.Serialize(responseString);
                var paseedResponse = jsonObj.ToObject<WelsatixResponse<List<WelsatixCreateTasksResponseDto>>>();
                Exceptionless.ExceptionlessClient.Default.CreateLog("Task Created on welsatix successfully ").AddTags("CreateTaskOnWelsatixAsync")
                .AddObject(logresponse).Submit();

                // Only the first created task is returned, and an empty Data list gives null.
                return paseedResponse.Data.FirstOrDefault();

            }
            else
            {
                var logresponse = JsonSerializer.Serialize(responseString);

                Exceptionless.ExceptionlessClient.Default.CreateLog("Task Created on welsatix failed ").AddTags("CreateTaskOnWelsatixFailed")
                .AddObject(logresponse).Submit();

                // default is null here, the same result as the blank-endpoint case.
                return default;
            }

        }

        public async Task<WelsatixCustomerResponseDto> GetCustomerByCustomerCode(string customerCode, CancellationToken cancellationToken)
        {
            // Unlike CreateTaskAsync, every exception here, including token failures and
            // cancellation, is caught, logged with the customer code and turned into null.
            try
            {
                var token = await _accessTokenProvider.GetAccessToken(cancellationToken);
                // customerCode is appended to the path exactly as given, without URL encoding.
                var request = new HttpRequestMessage(HttpMethod.Get, _appSettings.OpenApiWelsatixEndpoint + "/v3/Customers/" + customerCode);
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token.AccessToken);
                request.Headers.Add("Ocp-Apim-Subscription-Key", _appSettings.OcpApimSubscriptionKey);
                var response = await _httpClient.SendAsync(request, cancellationToken);
                var responseString = await response.Content.ReadAsStringAsync(cancellationToken);
                var noErrorInResponse = !responseString.ToLowerInvariant().Contains("\"haserror\":true");

                // Success uses the same test as CreateTaskAsync: exactly HTTP 200 and no error
                // flag in the body.
                if (response.StatusCode == HttpStatusCode.OK && noErrorInResponse)
                {
                    var jsonObj = JObject.Parse(responseString);
                    var logresponse = JsonSerializer.Serialize(responseString);
                    var paseedResponse = jsonObj.ToObject<WelsatixResponse<WelsatixCustomerResponseDto>>();
                    Exceptionless.ExceptionlessClient.Default.CreateLog($"Cutomer detail of {customerCode}", Exceptionless.Logging.LogLevel.Info).AddTags("GetCustomerByCustomerCode")
                    .AddObject(logresponse).Submit();
                    return paseedResponse.Data;
                }

            }
            catch (Exception ex)
            {
                ex.ToExceptionless().AddObject(customerCode).Submit();
                return null;
            }
            // A non-200 status or an error flag in the body falls through to here and returns null
            // without any log entry.
            return null;
        }
    }
}
