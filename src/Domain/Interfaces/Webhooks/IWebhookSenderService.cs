/*
 * Sends one event for a document to a webhook URL; maxRetries defaults to three.
 */
using valdaRia.Domain.Core.Enums;

namespace valdaRia.Delivery.Domain.Interfaces.Webhooks;

public interface IWebhookSenderService
{
    Task SendWebhookAsync(string etaxNo, string documentNo, string companyCode, Uri webhookUrl, WebhookEventType eventType, int maxRetries = 3);
}
