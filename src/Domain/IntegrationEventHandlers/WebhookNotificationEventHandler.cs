/*
 * For each WebhookNotificationEvent, fetches the webhook settings tied to the event's EtaxNo,
 * keeps those that enable the event's type, and sends to each one in turn. Sends are awaited one
 * after another, so a slow endpoint delays the ones after it, and an exception from one send ends
 * the loop.
 */
using EventBus.Abstractions;
using valdaRia.Delivery.Domain.Events;
using valdaRia.Delivery.Domain.Interfaces.Webhooks;

namespace valdaRia.Delivery.Domain.IntegrationEventHandlers;

/// <summary>
/// Sends the event to every webhook of the job task's company that subscribes to it.
/// </summary>
public class WebhookNotificationEventHandler : IIntegrationEventHandler<WebhookNotificationEvent>
{
    private readonly IWebhookIntegrationService webhookIntegrationService;
    private readonly IWebhookSenderService webhookSenderService;

    public WebhookNotificationEventHandler(IWebhookIntegrationService webhookIntegrationService, IWebhookSenderService webhookSenderService)
    {
        this.webhookIntegrationService = webhookIntegrationService;
        this.webhookSenderService = webhookSenderService;
    }

    public async Task Handle(WebhookNotificationEvent @event)
    {
        foreach (var setting in await webhookIntegrationService.GetWebhookSettingsAsync(@event.EtaxNo))
        {
            if (webhookIntegrationService.IsEventEnabled(setting, @event.EventType))
            {
                // setting.ProfileName fills the companyCode parameter; retries use
                // SendWebhookAsync's default of three.
                await webhookSenderService.SendWebhookAsync(@event.EtaxNo, @event.DocumentNo, setting.ProfileName, setting.WebHookUrl, @event.EventType);
            }
        }
    }
}
