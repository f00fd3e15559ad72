/*
 * Integration event pairing a SendLineMessageRequest with a channel access token string, both
 * carried in the event payload.
 */
using EventBus.Abstractions;
using valdaRia.Delivery.Domain.ViewModels.LineMessaging;

namespace valdaRia.Delivery.Domain.Events;

public class SendLineMessageEvent(SendLineMessageRequest request, string channelAccessToken) : IntegrationEvent
{
    public SendLineMessageRequest Request { get; } = request;
    public string ChannelAccessToken { get; } = channelAccessToken;
}
