/*
 * Registers the delivery application's services in the dependency-injection container: named HTTP
 * clients configured from options, the application services with their lifetimes, the integration
 * event handlers, and the startup hook that subscribes those handlers to the event bus. The
 * lambdas and type mappings here run only when the container or the HTTP client factory first
 * needs them. A missing or malformed setting therefore fails at resolution, not at registration.
 * The method returns the same collection so calls can be chained, as DeliverySystemBootstrap does.
 */
using System;
using System.Net.Http;
using EventBus.Abstractions;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.Models;
using valdaRia.Delivery.Application.AccessToken;
using valdaRia.Delivery.Application.Services;
using valdaRia.Delivery.Domain.Events;
using valdaRia.Delivery.Domain.IntegrationEventHandlers;
using valdaRia.Delivery.Domain.IntegrationEvents;
using valdaRia.Delivery.Domain.Interfaces;
using valdaRia.Delivery.Domain.Interfaces.Docsign;
using valdaRia.Delivery.Domain.Models.SmsMkt;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using valdaRia.Delivery.Domain.Interfaces.SolrabexCore;
using valdaRia.Delivery.Domain.Interfaces.Welsatix;
using valdaRia.Delivery.Domain.Interfaces.RD;
using valdaRia.Delivery.Domain.Interfaces.Webhooks;

namespace valdaRia.Delivery.Application.Configuration
{
    public static class ApplicationBootstrapper
    {
        public static IServiceCollection AddApplicationServices(this IServiceCollection services)
        {
            // Runs each time the factory builds this client and reads SmsMktSettings at that
            // point. A null or empty ApiEndpoint makes the Uri constructor throw, and the key and
            // secret go out as default headers on every request this client sends.
            services.AddHttpClient("SmsMktService", (sp, client) =>
            {
                var options = sp.GetRequiredService<IOptions<SmsMktSettings>>().Value;
                client.BaseAddress = new Uri(options.ApiEndpoint);
                client.DefaultRequestHeaders.Add("api_key", options.ApiKey);
                client.DefaultRequestHeaders.Add("secret_key", options.ApiSecret);
            });

            // No base address is set, so callers must pass absolute URLs. A receiver slower than
            // ten seconds cancels the request, which HttpClient reports as a
            // TaskCanceledException.
            services.AddHttpClient("WebhookClient", client =>
            {
                client.Timeout = TimeSpan.FromSeconds(10);
            });

            // Every call to the document API carries the X-Api-Key header; its paths are absolute.
            // The other clients are called with relative paths, so each takes its base address
            // from UrlsConfig.
            services.AddTransient<ValdaRiaTOneAuthenticationHandler>();
            // Named with the handler's constant, so callers must use that same string to get this
            // client. AddHttpMessageHandler adds the handler to this client's pipeline only, which
            // means the other named clients go out without the header.
            services.AddHttpClient(ValdaRiaTOneAuthenticationHandler.HttpClientName)
                .AddHttpMessageHandler<ValdaRiaTOneAuthenticationHandler>();
            // Each of these four clients reads its base address from UrlsConfig when the factory
            // creates it. The Uri constructor throws there if the configured value is null or
            // empty.
            services.AddHttpClient("WelsatixClient", (sp, client) =>
                client.BaseAddress = new Uri(sp.GetRequiredService<IOptions<UrlsConfig>>().Value.Welsatix));
            services.AddHttpClient("WelsatixCrmPortalClient", (sp, client) =>
                client.BaseAddress = new Uri(sp.GetRequiredService<IOptions<UrlsConfig>>().Value.WelsatixCrmPortal));
            services.AddHttpClient("ClientPortalClient", (sp, client) =>
                client.BaseAddress = new Uri(sp.GetRequiredService<IOptions<UrlsConfig>>().Value.ClientPortal));
            services.AddHttpClient("SolrabexCoreClient", (sp, client) =>
                client.BaseAddress = new Uri(sp.GetRequiredService<IOptions<UrlsConfig>>().Value.SolrabexCore));

            // Singletons live for the whole process, so these two must not take scoped
            // dependencies, which the container rejects when scope validation is on.
            services.AddSingleton<ISmsMktService, SmsMktService>();
            services.AddSingleton<ILineMessageService, LineMessageService>();
            // Scoped: one instance per container scope, shared by everything resolved within that
            // scope and disposed with it.
            services.AddScoped<ISmsService, SmsService>();
            services.AddScoped<IEDocService, EDocAppService>();
            services.AddScoped<IDocOneService, DocOneService>();
            services.AddScoped<IDownloadService, DownloadService>();
            services.AddScoped<IShortenUrlService, ShortenUrlService>();
            services.AddScoped<IDocSignService, DocSignService>();
            services.AddScoped<IDocSignV2Service, DocSignV2Service>();
            services.AddScoped<ISolrabexCoreService, SolrabexCoreService>();
            services.AddScoped<IAccessTokenProvider, AccessTokenProvider>();
            services.AddScoped<IWelsatixService, WelsatixService>();
            services.AddScoped<IRdService, RdService>();
            services.AddScoped<ICertificateService, CertificateService>();
            services.AddScoped<IIntegrityCheckService, IntegrityCheckService>();
            services.AddScoped<ICpaSettingService, CpaSettingService>();
            services.AddScoped<IWebhookSenderService, WebhookSenderService>();
            services.AddScoped<IWebhookIntegrationService, WebhookIntegrationService>();
            services.AddScoped<IETaxGoToneService, ValdaRiaToneService>();
            services.AddScoped<IClientPortalService, ClientPortalService>();

            // Handlers are transient, so each resolution gives a new instance. One handler class
            // serves several event types by implementing the generic interface once per event:
            // EDocIntegrationEventHandler for two here and
            // ProcessTaskDeliveryIntegrationEventHandler for eleven below.
            // DeliveryRunOnServiceStartup subscribes by these interface types, so each subscribed
            // event needs a line here.
            services.AddTransient<IIntegrationEventHandler<CopyFileForEDocIntegrationEvent>, EDocIntegrationEventHandler>();
            services.AddTransient<IIntegrationEventHandler<FileForEDocCopiedIntegrationEvent>, EDocIntegrationEventHandler>();
            services.AddTransient<IIntegrationEventHandler<DocOneAccessLogDownloadIntegrationEvent>, DocOneAccessLogIntegrationEventHandler>();
            services.AddTransient<IIntegrationEventHandler<DocOneAccessLogGetFileInfoListIntegrationEvent>, DocOneAccessLogIntegrationEventHandler>();
            services.AddTransient<IIntegrationEventHandler<DocOneAccessLogGetPdfFileIntegrationEvent>, DocOneAccessLogIntegrationEventHandler>();
            services.AddTransient<IIntegrationEventHandler<ProcessTaskDocOneIntegrationEvent>, ProcessTaskDeliveryIntegrationEventHandler>();
            services.AddTransient<IIntegrationEventHandler<ProcessTaskEmailDeliveryIntegrationEvent>, ProcessTaskDeliveryIntegrationEventHandler>();
            services.AddTransient<IIntegrationEventHandler<ProcessTaskPrintDeliveryIntegrationEvent>, ProcessTaskDeliveryIntegrationEventHandler>();
            services.AddTransient<IIntegrationEventHandler<ProcessTaskScheduleEmailDeliveryIntegrationEvent>, ProcessTaskDeliveryIntegrationEventHandler>();
            services.AddTransient<IIntegrationEventHandler<ProcessTaskScheduleSmsDeliveryIntegrationEvent>, ProcessTaskDeliveryIntegrationEventHandler>();
            services.AddTransient<IIntegrationEventHandler<ProcessTaskSmsDeliveryIntegrationEvent>, ProcessTaskDeliveryIntegrationEventHandler>();
            services.AddTransient<IIntegrationEventHandler<ProcessTaskTransferRdIntegrationEvent>, ProcessTaskDeliveryIntegrationEventHandler>();
            services.AddTransient<IIntegrationEventHandler<ProcessTaskTransferRdScheduleIntegrationEvent>, ProcessTaskDeliveryIntegrationEventHandler>();
            services.AddTransient<IIntegrationEventHandler<ResendRequestIntegrationEvent>, ProcessTaskDeliveryIntegrationEventHandler>();
            services.AddTransient<IIntegrationEventHandler<ProcessTaskTransferRdCustomEvent>, ProcessTaskDeliveryIntegrationEventHandler>();
            services.AddTransient<IIntegrationEventHandler<ProcessTaskRetryEmailDeliveryEvent>, ProcessTaskDeliveryIntegrationEventHandler>();
            services.AddTransient<IIntegrationEventHandler<UploadEbXmlIntegrationEvent>, EbXmlIntegrationEventHandler>();
            services.AddTransient<IIntegrationEventHandler<UploadExternalSftpIntegrationEvent>, ExternalSftpIntegrationEventHandler>();
            services.AddTransient<IIntegrationEventHandler<SendLineMessageEvent>, SendLineMessageEventHandler>();
            services.AddTransient<IIntegrationEventHandler<ProcessTaskTimelineHistoryEvent>, ProcessTaskTimelineHistoryEventHandler>();
            //Webhook
            services.AddTransient<IIntegrationEventHandler<WebhookNotificationEvent>, WebhookNotificationEventHandler>();
            // Also registered as its concrete type with scoped lifetime. Code asking for the class
            // directly gets one instance per scope, while resolving it through the interface above
            // still gives a new one each time.
            services.AddScoped<WebhookNotificationEventHandler>();

            // Resolving IRunOnServiceStartup yields DeliveryRunOnServiceStartup, whose RunAsync
            // subscribes the handlers above to the event bus.
            services.AddTransient<IRunOnServiceStartup, DeliveryRunOnServiceStartup>();
            return services;
        }
    }
}
