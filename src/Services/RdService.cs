/*
 * Looks up company branches by search text through a named HTTP client and returns the
 * deserialized service response. When the current system user has a bearer token, it is added as
 * the Authorization header exactly as returned.
 */
using System.Net;
using valdaRia.Delivery.Domain.ViewModels.RD;
using Microsoft.Extensions.Configuration;
using valdaRia.Delivery.Domain.Interfaces.RD;
using Newtonsoft.Json;
using valdaRia.Delivery.Domain.Interfaces;
using valdaRia.Domain.Core.Interfaces;
using System.Net.Http.Headers;

namespace valdaRia.Delivery.Application.Services;

public class RdService : IRdService
{
    private readonly ISystemUser systemUser;
    private readonly IHttpClientFactory httpClientFactory;
    
    public RdService(ISystemUser systemUser, IHttpClientFactory httpClientFactory) 
    {
        this.systemUser = systemUser;
        this.httpClientFactory = httpClientFactory;
    }

    public async Task<ServiceResponseViewModel<CompanyBranchViewModel>> SearchCompanyBranch(string text)
    {
        var httpClient = httpClientFactory.CreateClient("WelsatixCrmPortalClient");
        var token = systemUser.GetBearerToken();
        if (token != null)
        {
            httpClient.DefaultRequestHeaders.Add("Authorization", token);
        }
        
        // The text is URL-escaped and null becomes an empty string, so the query string is always
        // well formed.
        using var responseMessage = await httpClient.GetAsync($"customer/tax-search?text={Uri.EscapeDataString(text ?? string.Empty)}");

        // The body is deserialized without checking the HTTP status, so error replies go through
        // the same conversion.
        var responseString = await responseMessage.Content.ReadAsStringAsync();
        var responseValue = JsonConvert.DeserializeObject<ServiceResponseViewModel<CompanyBranchViewModel>>(responseString);
        return responseValue;
    }
}
