using EventBus.Abstractions;
using valdaRia.Delivery.Domain.Events;

namespace valdaRia.Delivery.Domain.IntegrationEventHandlers;

public class WebhookNotificationEventHandler : IIntegrationEventHandler<WebhookNotificationEvent>
{
    public Task Handle(WebhookNotificationEvent @event) => throw new NotSupportedException("Webhooks is not written yet.");
}
