/*
 * Values run 0 to 2 in declaration order, so reordering them shifts the event numbers
 * WebhookTopicEvent derives (0 gives 1).
 */
namespace valdaRia.Domain.Core.Enums;

public enum WebhookEventType
{
    EmailDelivered,
    SmsDelivered,
    RdSubmitted
}
