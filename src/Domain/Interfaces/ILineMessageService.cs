/*
 * Pushes a message to a channel, using the channel access token passed in with each call.
 */
using valdaRia.Delivery.Domain.ViewModels.LineMessaging;

namespace valdaRia.Delivery.Domain.Interfaces;

public interface ILineMessageService
{
    Task<SendLineMessageResponse> SendPushMessageAsync(SendLineMessageRequest request, string channelAccessToken);
}
