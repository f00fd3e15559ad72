/*
 * Loads the webhook settings tied to an EtaxNo, and tells whether a given setting enables an event
 * type.
 */
using valdaRia.Delivery.Domain.ViewModels;
using valdaRia.Domain.Core.Enums;

namespace valdaRia.Delivery.Domain.Interfaces.Webhooks;

public interface IWebhookIntegrationService
{
    Task<List<WebhookSettingViewModel>> GetWebhookSettingsAsync(string etaxNo);

    bool IsEventEnabled(WebhookSettingViewModel setting, WebhookEventType eventType);
}
