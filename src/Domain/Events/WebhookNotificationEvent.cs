/*
 * Integration event naming one document of a job task together with a WebhookEventType value, all
 * read-only.
 */
using EventBus.Abstractions;
using valdaRia.Domain.Core.Enums;

namespace valdaRia.Delivery.Domain.Events;

public class WebhookNotificationEvent(string etaxNo, string documentNo, WebhookEventType eventType) : IntegrationEvent
{
    public string EtaxNo { get; } = etaxNo;
    public string DocumentNo { get; } = documentNo;
    public WebhookEventType EventType { get; } = eventType;
}
