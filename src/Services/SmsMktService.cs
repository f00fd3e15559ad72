/*
 * Wraps the SMS marketing gateway. Sending a message and fetching a delivery report both go
 * through one POST helper, which serializes the request without nulls, reads the reply as an
 * SmsMktResponse and sets IsSuccess. The service counts as enabled only when the endpoint, key and
 * secret are all non-blank, and SmsService checks this before calling it.
 */
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using valdaRia.Delivery.Domain.Interfaces;
using valdaRia.Delivery.Domain.Models.SmsMkt;
using valdaRia.Domain.Core.Helpers;
using Exceptionless;
using Microsoft.Extensions.Options;
using Newtonsoft.Json.Linq;

namespace valdaRia.Delivery.Application.Services;

public class SmsMktService : ISmsMktService
{
    private readonly IHttpClientFactory httpClientFactory;
    private readonly IOptions<SmsMktSettings> options;
    private SmsMktSettings Settings => options.Value;
    
    public SmsMktService(IHttpClientFactory httpClientFactory, IOptions<SmsMktSettings> options)
    {
        this.httpClientFactory = httpClientFactory;
        this.options = options;
    }

    /// <summary>
    /// All three settings must be present; any blank one turns the service off.
    /// </summary>
    public bool IsEnabled => !string.IsNullOrWhiteSpace(Settings.ApiEndpoint) &&
                             !string.IsNullOrWhiteSpace(Settings.ApiKey) &&
                             !string.IsNullOrWhiteSpace(Settings.ApiSecret);

    public Task<SmsMktResponse<List<SmsMktGetDeliveryReportResponse>>>
        GetDeliveryReportAsync(string transactionId) =>
        SendRequestAsync<List<SmsMktGetDeliveryReportResponse>>("api/get-delivery-report", new SmsMktGetDeliveryStatus(transactionId));

    public async Task<SmsMktResponse<SmsMktSendMessageResponse>> SendMessageAsync(SmsMktSendMessage message)
        => await SendRequestAsync<SmsMktSendMessageResponse>("api/send-message", message);

    /// <summary>
    /// The endpoints are relative, so each request resolves against the base address of the client
    /// registered under this class's name.
    /// </summary>
    private async Task<SmsMktResponse<TResult>> SendRequestAsync<TResult>(string endpoint, object request) where TResult : class
    {
        var httpClient = httpClientFactory.CreateClient(nameof(SmsMktService));
        using var httpRequest = new HttpRequestMessage(HttpMethod.Post, endpoint);
        httpRequest.Content = JsonConvertNoNull.ToJsonStringContent(request);

        using var res = await httpClient.SendAsync(httpRequest, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false);
        var resString = await res.Content.ReadAsStringAsync();
        try
        {
            var response = JObject.Parse(resString).ToObject<SmsMktResponse<TResult>>();
            // Success needs both the gateway's own success code and a 2xx HTTP status, so a
            // gateway error inside a 200 reply still counts as failure.
            response.IsSuccess = response.Code == SmsMktStatusCode.Success && res.IsSuccessStatusCode;
            return response;
        }
        catch (Newtonsoft.Json.JsonReaderException jsonReaderException)
        {
            jsonReaderException.ToExceptionless().AddObject(resString).Submit();
            return new SmsMktResponse<TResult>() { IsSuccess = false };
        }
    }
}
