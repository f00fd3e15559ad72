/*
 * Calls a client-portal HTTP API for subscription data: the current subscription of one client via
 * an API key, the customer-code subscription of one client via the system user's bearer token, and
 * subscription summaries for every company's customer code. Non-success statuses and body-parsing
 * failures return null or an empty list, and most are logged to Exceptionless first. Only the
 * injected settings and clients are shared between calls.
 */
using System.Net.Http.Json;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.Models;
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Delivery.Domain.Interfaces;
using Exceptionless;
using Microsoft.Extensions.Options;
using Newtonsoft.Json.Linq;
using valdaRia.Domain.Core.Interfaces;

namespace valdaRia.Delivery.Application.Services;

public class ClientPortalService : IClientPortalService
{

    private readonly IHttpClientFactory _httpClientFactory;
    /// <summary>
    /// Read once from options when the service is built; it supplies the API key and the portal
    /// endpoint.
    /// </summary>
    private readonly AppSettings _appSettings;
    private readonly ISystemUser _systemUser;
    private readonly ICompanyRepository _companyRepository;
    
    public ClientPortalService(
        IHttpClientFactory httpClientFactory,
        IOptions<AppSettings> options,
        ISystemUser systemUser,
        ICompanyRepository companyRepository)
    {
        _httpClientFactory = httpClientFactory;
        _appSettings = options.Value;
        _systemUser = systemUser;
        _companyRepository = companyRepository;
    }

    public async Task<ServiceResponseViewModel<CurrentSubscriptionModel>?> GetCurrentSubscriptionInternalAsync(int clientId, CancellationToken cancellationToken = default)
    {
        // The relative request path below depends on the base address configured for this named
        // client, and the headers are added to this client instance only.
        var apiKeyClient = this._httpClientFactory.CreateClient("ClientPortalClient");
        apiKeyClient.DefaultRequestHeaders.Add("x-appname", "valdaria");
        apiKeyClient.DefaultRequestHeaders.Add("X-API-KEY", _appSettings.ClientPortalApiKey);
        // Requests the current subscription under a fixed product id; a non-success status returns
        // null without logging.
        var apiKeyResponse = await apiKeyClient.GetAsync($"v2/Subscriptions/current/api-key?productId=104&clientId={clientId}",cancellationToken);
        if (!apiKeyResponse.IsSuccessStatusCode)
        {
            return null;
        }
        string apiKeyContent = await apiKeyResponse.Content.ReadAsStringAsync(cancellationToken);
        try
        {
            var response =
                JObject.Parse(apiKeyContent).ToObject<ServiceResponseViewModel<CurrentSubscriptionModel>>();
            return response;
        }
        catch (Exception e)
        {

            // A body that cannot be parsed is logged together with the raw text and the client id,
            // then null is returned.
            e.ToExceptionless()
                .SetMessage(nameof(GetCurrentSubscriptionInternalAsync))
                .AddObject(apiKeyContent, "apiKeyContent")
                .AddObject(clientId.ToString(), "clientId")
                .Submit();
            
            return null;
        }
       
    }
    
    public async Task<CustomerSubscriptionModel?> GetCustomerSubscriptionAsync(int clientId, CancellationToken cancellationToken = default)
        {
        
            // This call builds an absolute URL from the configured endpoint and sends it through
            // an unnamed client.
            var request = new HttpRequestMessage(HttpMethod.Get, $"{_appSettings.ClientPortalClientEndpoint}/api/Clients/{clientId}/customer-code");

            // Removes the scheme word from the stored token so the header is not sent as "Bearer
            // Bearer ..."; a null token gives a header with no parameter.
            string? bearerToken = _systemUser.GetBearerToken()?.Replace("Bearer ", "", StringComparison.OrdinalIgnoreCase)
                ?.Replace("bearer ", "", StringComparison.OrdinalIgnoreCase);

            request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", bearerToken);
            var response = await _httpClientFactory.CreateClient().SendAsync(request,cancellationToken);
            // Both outcomes are logged, but only a failure returns early.
            if (response.IsSuccessStatusCode)
            {
                Exceptionless.ExceptionlessClient.Default.CreateLog("GetCustomerCodeClientPortalSuccess")
                    .AddObject(clientId, "clientId")
                    .Submit();	
            }
            else
            {
            
                Exceptionless.ExceptionlessClient.Default.CreateLog("GetCustomerCodeClientPortalFailed")
                    .AddObject(clientId, "clientId")
                    .Submit();	
                return null;
            }

            try
            {
        string apiKeyContent = await response.Content.ReadAsStringAsync(cancellationToken);
        // The body is expected in the ServiceResponseViewModel envelope and only its Data is
        // returned; a null envelope makes the Data access throw, which the catch turns into null.
        var responseSubscription = JObject.Parse(apiKeyContent).ToObject<ServiceResponseViewModel<CustomerSubscriptionModel>?>();
            
                Exceptionless.ExceptionlessClient.Default.CreateLog("apiKeySubscriptionResponse")
                    .AddObject(apiKeyContent, "apiKeyContent")
                    .AddObject(clientId, "clientId")
                    .Submit();	
                
        return responseSubscription.Data;
            }
            catch (Exception e)
            {
                e.ToExceptionless()
                    .SetMessage("GetCustomerSubscriptionInternalAsync")
                    .AddObject(clientId.ToString(), "clientId")
                    .Submit();
                return null;
            }
        }

    public async Task<List<ClientSubscriptionResponseDto?>> GetAllCustomerSubscriptionsAsync(
        CancellationToken cancellationToken = default)
    {
        // Puts every company's customer code into one POST body, so a single request covers all
        // companies; with no companies an empty list is still sent.
        var customerCodeListDto = new { CustomerCodes = (await _companyRepository.GetAllCompaniesAsync()).Select(c => c.CustomerCode).ToList() };
        var httpClient = _httpClientFactory.CreateClient("ClientPortalClient");
        var request = new HttpRequestMessage(HttpMethod.Post, $"Subscriptions/etax-go")
        {
            Content = JsonContent.Create(customerCodeListDto)
        };
        request.Headers.Add("x-appname", "valdaria");

        // The token is attached only when present, after the scheme word is removed and the rest
        // is trimmed.
        var bearerToken = _systemUser.GetBearerToken();
        if (!string.IsNullOrEmpty(bearerToken))
        {
            var token = bearerToken.Replace("Bearer ", "", StringComparison.OrdinalIgnoreCase).Trim();
            request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
        }

        try
        {
            // ResponseHeadersRead returns as soon as the headers arrive and the body is read
            // afterwards; using disposes the response on every path.
            using var response = await httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken);

            if (!response.IsSuccessStatusCode)
            {
                var errorContent = await response.Content.ReadAsStringAsync(cancellationToken);
                Exceptionless.ExceptionlessClient.Default.CreateLog("GetAllCustomerSubscriptionsAsync")
                    .AddObject(response.StatusCode.ToString(), "statusCode")
                    .AddObject(errorContent, "errorContent")
                    .Submit();
                return [];
            }
            
            var apiKeyContent = await response.Content.ReadAsStringAsync(cancellationToken);
            var responseContent = JObject.Parse(apiKeyContent).ToObject<ServiceResponseViewModel<List<SubscriptionSummary>>>();

            // Flattens each summary: a missing Transaction gives a balance of 0, a missing
            // SubscriptionItem gives IsActive false, and a null Data gives an empty list.
            var result = (responseContent?.Data ?? []).Select(sub => new ClientSubscriptionResponseDto
            {
                PlanName = sub.PlanName,
                CustomerCode = sub.CustomerCode,
                DateLastBilling = sub.DateLastBilling,
                BillingCycleEndDate = sub.BillingCycleEndDate,
                DayRemaining = sub.DayRemaining,
                BillingType = sub.BillingType,
                SubscriptionId = sub.SubscriptionId,
                TransactionBalance = sub.Transaction?.TransactionBalance ?? 0,
                IsActive = sub.SubscriptionItem?.IsActive ?? false
            }).ToList();

            return result;
        }
        catch (Exception e)
        {
            // Any exception while sending, reading or parsing is logged with its message and stack
            // trace, and an empty list is returned.
            e.ToExceptionless()
                .SetMessage(nameof(GetAllCustomerSubscriptionsAsync))
                .AddObject(e.Message, "errorMessage")
                .AddObject(e.StackTrace, "stackTrace")
                .Submit();

            return [];
        }
    }
}
