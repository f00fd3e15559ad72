/*
 * Passes each SendLineMessageEvent's request and channel access token to
 * ILineMessageService.SendPushMessageAsync. The response is dropped, because the
 * Task<SendLineMessageResponse> is returned only as a Task.
 */
using EventBus.Abstractions;
using valdaRia.Delivery.Domain.Events;
using valdaRia.Delivery.Domain.Interfaces;

namespace valdaRia.Delivery.Domain.IntegrationEventHandlers;

public class SendLineMessageEventHandler : IIntegrationEventHandler<SendLineMessageEvent>
{
    private readonly ILineMessageService lineMessageService;

    public SendLineMessageEventHandler(ILineMessageService lineMessageService)
    {
        this.lineMessageService = lineMessageService;
    }

    public Task Handle(SendLineMessageEvent @event) => lineMessageService.SendPushMessageAsync(@event.Request, @event.ChannelAccessToken);
}
