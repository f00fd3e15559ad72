/*
 * Loads the stored webhook configurations for a tax number and turns each usable one into a
 * setting that holds its target URI and its subscribed topic/event pairs. Callers can then ask
 * whether one of those settings covers a given event type. GetWebhookSettingsAsync reads the
 * configurations through the activity repository. It reports malformed URLs or event JSON to
 * Exceptionless rather than failing, and any other error yields an empty list. IsEventEnabled
 * works on a setting produced this way and turns the event type into numbers through
 * WebhookTopicEvent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using valdaRia.Delivery.Domain.Interfaces.Webhooks;
using valdaRia.Delivery.Domain.ViewModels;
using valdaRia.Domain.Core.Enums;
using valdaRia.Domain.Core.Helpers;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.ViewModels;
using Exceptionless;
using Newtonsoft.Json;

namespace valdaRia.Delivery.Application.Services
{
    public class WebhookIntegrationService : IWebhookIntegrationService
    {
        private IWebHookActivityRepository _webHookActivityRepository;

        public WebhookIntegrationService(IWebHookActivityRepository webHookActivityRepository)
        {
            _webHookActivityRepository = webHookActivityRepository;
        }

        /// <summary>
        /// Get webhook settings for an ETaxNo
        /// Returns a list of webhook setting view models
        /// </summary>
        public async Task<List<WebhookSettingViewModel>> GetWebhookSettingsAsync(string etaxNo)
        {
            try
            {
                var configs = await _webHookActivityRepository.GetByEtaxNoAsync(etaxNo);

                // A null result and an empty repository result both give a new empty list, so
                // callers never receive null here.
                if (configs == null || !configs.Any())
                {
                    return new List<WebhookSettingViewModel>();
                }

                var webhookSettings = new List<WebhookSettingViewModel>();

                foreach (var config in configs)
                {
                    // Entries missing either the URL or the events JSON are dropped silently,
                    // without any log entry.
                    if (string.IsNullOrEmpty(config.WebhookUrl) || string.IsNullOrEmpty(config.EventsJson))
                    {
                        continue;
                    }

                    // This try covers a single entry, so a bad URL or bad JSON discards only that
                    // entry and the loop goes on with the rest.
                    try
                    {
                        // A JSON literal null gives a null list and "[]" gives an empty one. The
                        // check below skips both, so a setting is added only when it has at least
                        // one event.
                        var events = JsonConvert.DeserializeObject<List<PlatformWebhookEvent>>(config.EventsJson);
                        if (events != null && events.Any())
                        {
                            // new Uri throws UriFormatException for a relative or malformed URL,
                            // which the catch below handles, so that setting is not added. A null
                            // CompanyCode becomes the profile name "Unknown".
                            webhookSettings.Add(new WebhookSettingViewModel
                            {
                                ProfileName = config.CompanyCode ?? "Unknown",
                                WebHookUrl = new Uri(config.WebhookUrl),
                                Events = events.Select(e => new WebhookEventViewModel
                                {
                                    Topic = e.Topic,
                                    Event = e.Event,
                                    TopicEvent = e.TopicEvent
                                }).ToList()
                            });
                        }
                    }
                    catch (UriFormatException ex)
                    {
                        ex.ToExceptionless()
                            .SetProperty("EtaxNo", etaxNo)
                            .SetProperty("CompanyCode", config.CompanyCode)
                            .SetProperty("WebHookUrl", config.WebhookUrl)
                            .AddTags("webhook", "invalid-url")
                            .Submit();
                    }
                    catch (JsonException ex)
                    {
                        ex.ToExceptionless()
                            .SetProperty("EtaxNo", etaxNo)
                            .SetProperty("EventsJson", config.EventsJson)
                            .AddTags("webhook", "invalid-json")
                            .Submit();
                    }
                }

                return webhookSettings;
            }
            catch (Exception ex)
            {
                // Repository failures and any other error not caught per entry end up here. They
                // are logged and turned into an empty list, so a failed lookup returns the same
                // value as having no webhooks at all.
                ex.ToExceptionless()
                    .SetProperty("EtaxNo", etaxNo)
                    .AddTags("webhook")
                    .Submit();
                return new List<WebhookSettingViewModel>();
            }
        }

        /// <summary>
        /// Check if an event should be sent based on webhook settings
        /// </summary>
        public bool IsEventEnabled(WebhookSettingViewModel setting, WebhookEventType eventType)
        {
            // A null setting and a setting with a null event list both count as disabled.
            if (setting?.Events == null)
            {
                return false;
            }

            // The event type is split into the same topic and event numbers stored on each event.
            // For example, a type that maps to (2, 5) is enabled only if some event has Topic 2
            // and Event 5; TopicEvent is not consulted.
            var (topic, eventNum) = WebhookTopicEvent.GetTopicEventNumbers(eventType);

            return setting.Events.Any(e => e.Topic == topic && e.Event == eventNum);
        }
    }
}
