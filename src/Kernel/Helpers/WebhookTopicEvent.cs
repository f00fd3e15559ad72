using valdaRia.Domain.Core.Enums;

namespace valdaRia.Domain.Core.Helpers;

/// <summary>
/// The topic and event numbers a webhook subscription stores for each event type, and the
/// "topic.event" name sent to the receiver.
/// </summary>
public static class WebhookTopicEvent
{
    private const int DeliveryTopic = 1;

    public static (int Topic, int Event) GetTopicEventNumbers(WebhookEventType eventType)
    {
        return (DeliveryTopic, (int)eventType + 1);
    }

    public static string GetTopicEventString(WebhookEventType eventType)
    {
        return $"delivery.{eventType}";
    }
}
