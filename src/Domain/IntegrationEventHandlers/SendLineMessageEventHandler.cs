using EventBus.Abstractions;
using valdaRia.Delivery.Domain.Events;

namespace valdaRia.Delivery.Domain.IntegrationEventHandlers;

public class SendLineMessageEventHandler : IIntegrationEventHandler<SendLineMessageEvent>
{
    public Task Handle(SendLineMessageEvent @event) => throw new NotSupportedException("LINE push is not written yet.");
}
