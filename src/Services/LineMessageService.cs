/*
 * Sends a push message through the LINE Messaging API and turns the reply into a success or error
 * response object. The request is serialized with camel-case names and without nulls, then
 * authorized with the caller's channel token. A failed HTTP status is logged together with both
 * bodies and yields null. On a successful status, the body is read first as a success shape, then
 * as an error shape, and an exception is thrown if neither fits.
 */
using System.Net;
using System.Net.Http.Headers;
using valdaRia.Core.Domain.Models.Enums;
using valdaRia.Delivery.Domain.Interfaces;
using valdaRia.Delivery.Domain.ViewModels.LineMessaging;
using Exceptionless;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace valdaRia.Delivery.Application.Services;

public class LineMessageService : ILineMessageService
{
    private readonly HttpClient httpClient;
    public LineMessageService(HttpClient httpClient)
    {
        this.httpClient = httpClient;
    }

    public async Task<SendLineMessageResponse?> SendPushMessageAsync(SendLineMessageRequest request, string channelAccessToken)
    {
        var httpRequest = new HttpRequestMessage(HttpMethod.Post, "https://api.line.me/v2/bot/message/push")
        {
            Content = new StringContent(
                JsonConvert.SerializeObject(request, new JsonSerializerSettings
                {
                    ContractResolver = new CamelCasePropertyNamesContractResolver(),
                    NullValueHandling = NullValueHandling.Ignore,
                }),
                System.Text.Encoding.UTF8, "application/json")
        };
        httpRequest.Headers.Authorization = new AuthenticationHeaderValue("Bearer", channelAccessToken);
        
        var response = await httpClient.SendAsync(httpRequest);
        var responseContent = await response.Content.ReadAsStringAsync();
        
        // The request and response bodies are attached to the log so a rejected push can be
        // diagnosed; the caller sees only null.
        if (!response.IsSuccessStatusCode)
        {
            var requestContent = await httpRequest.Content!.ReadAsStringAsync();
            ExceptionlessClient.Default.CreateLog($"LineMessageService", $"Failed response with status: {response.StatusCode}", Exceptionless.Logging.LogLevel.Error)
                .AddObject(requestContent, "requestContent")
                .AddObject(responseContent, "responseContent")
                .AddTags(LogTagGroup.LineDelivery)
                .Submit();
            
            return null;
        }
        
        try
        {
            // A parse failure here is swallowed so the error shape can be tried next; a body that
            // parses but has no SentMessages also falls through.
            var successResult = JsonConvert.DeserializeObject<SendLineMessageSuccessResponse>(responseContent);

            if (successResult is { SentMessages: not null })
            {
                // Success is recorded as a feature-usage event that names the recipient id.
                ExceptionlessClient.Default.CreateFeatureUsage("LineMessageService - [SUCCESS] userId: " + request.To)
                    .AddTags(LogTagGroup.LineDelivery)
                    .Submit();

                return successResult;
            }
        }
        catch (JsonException)
        {
        }

        try
        {
            var errorResult = JsonConvert.DeserializeObject<SendLineMessageErrorResponse>(responseContent);
            if (errorResult is { Message: not null })
            {
		        return errorResult;
            }
        }
        catch (JsonException)
        {
        }

        // Reached when the body matches neither shape, for example an empty JSON object.
        throw new InvalidOperationException("Unexpected response format.");
    }
}
