/*
 * Subscribes the delivery integration events to the event bus when the service starts. RunAsync,
 * the startup entry point, calls ConfigureDeliveryEventBus, which awaits each subscription in turn
 * and passes a group-name suffix with it. Events given the same suffix are subscribed under the
 * same group. Each handler type named is the IIntegrationEventHandler interface, which resolves
 * through the registrations in ApplicationBootstrapper.
 */
using EventBus.Abstractions;
using System.Threading.Tasks;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Delivery.Domain.Events;
using valdaRia.Delivery.Domain.IntegrationEvents;

namespace valdaRia.Delivery.Application.Configuration
{
    public class DeliveryRunOnServiceStartup : IRunOnServiceStartup
    {
        /// <summary>
        /// The injected bus is the only state the class holds, and every subscription goes through
        /// it.
        /// </summary>
        private readonly IEventBus eventBus;
        public DeliveryRunOnServiceStartup(IEventBus eventBus)
        {
            this.eventBus = eventBus;
        }

        /// <summary>
        /// Subscriptions are awaited one at a time, so if any SubscribeAsync call throws, the
        /// exception ends the method and no later subscription is made.
        /// </summary>
        public async Task ConfigureDeliveryEventBus()
        {
            #region [Delivery queue]
            // Seven event types share this group, and the suffix is passed unchanged as the group
            // argument of each SubscribeAsync call.
            var groupName = "-Delivery";
            await eventBus.SubscribeAsync<ProcessTaskDocOneIntegrationEvent, IIntegrationEventHandler<ProcessTaskDocOneIntegrationEvent>>(groupName);
            await eventBus.SubscribeAsync<ProcessTaskPrintDeliveryIntegrationEvent, IIntegrationEventHandler<ProcessTaskPrintDeliveryIntegrationEvent>>(groupName);
            await eventBus.SubscribeAsync<ResendRequestIntegrationEvent, IIntegrationEventHandler<ResendRequestIntegrationEvent>>(groupName);
            await eventBus.SubscribeAsync<SendLineMessageEvent, IIntegrationEventHandler<SendLineMessageEvent>>(groupName);
            await eventBus.SubscribeAsync<WebhookNotificationEvent, IIntegrationEventHandler<WebhookNotificationEvent>>(groupName);
            await eventBus.SubscribeAsync<ProcessTaskRetryEmailDeliveryEvent, IIntegrationEventHandler<ProcessTaskRetryEmailDeliveryEvent>>(groupName);
            await eventBus.SubscribeAsync<FileForEDocCopiedIntegrationEvent, IIntegrationEventHandler<FileForEDocCopiedIntegrationEvent>>(groupName);
            #endregion

            
            #region [DeliveryNoWait queue]
            // Six events go to this second group: the RD transfer events in plain, scheduled and
            // custom form, and the three DocOne access-log events.
            var groupNoWaitName = "-DeliveryNoWait";
            await eventBus.SubscribeAsync<ProcessTaskTransferRdIntegrationEvent, IIntegrationEventHandler<ProcessTaskTransferRdIntegrationEvent>>(groupNoWaitName);
            await eventBus.SubscribeAsync<ProcessTaskTransferRdScheduleIntegrationEvent, IIntegrationEventHandler<ProcessTaskTransferRdScheduleIntegrationEvent>>(groupNoWaitName);
            await eventBus.SubscribeAsync<DocOneAccessLogDownloadIntegrationEvent, IIntegrationEventHandler<DocOneAccessLogDownloadIntegrationEvent>>(groupNoWaitName);
            await eventBus.SubscribeAsync<DocOneAccessLogGetPdfFileIntegrationEvent, IIntegrationEventHandler<DocOneAccessLogGetPdfFileIntegrationEvent>>(groupNoWaitName);
            await eventBus.SubscribeAsync<DocOneAccessLogGetFileInfoListIntegrationEvent, IIntegrationEventHandler<DocOneAccessLogGetFileInfoListIntegrationEvent>>(groupNoWaitName);
            await eventBus.SubscribeAsync<ProcessTaskTransferRdCustomEvent, IIntegrationEventHandler<ProcessTaskTransferRdCustomEvent>>(groupNoWaitName);
            #endregion

            // The external SFTP upload, the ebXML upload and the timeline history each get a group
            // of their own, with one event per group.
            var groupExternalName = "-Delivery-External";
            await eventBus.SubscribeAsync<UploadExternalSftpIntegrationEvent, IIntegrationEventHandler<UploadExternalSftpIntegrationEvent>>(groupExternalName);
            
            var groupRDName = "-Delivery-RD";
            await eventBus.SubscribeAsync<UploadEbXmlIntegrationEvent, IIntegrationEventHandler<UploadEbXmlIntegrationEvent>>(groupRDName);

            var groupTimelineName = "-Delivery-Timeline";
            await eventBus.SubscribeAsync<ProcessTaskTimelineHistoryEvent, IIntegrationEventHandler<ProcessTaskTimelineHistoryEvent>>(groupTimelineName);
        }

        /// <summary>
        /// Returns the task from ConfigureDeliveryEventBus without awaiting it, so a subscription
        /// failure reaches whoever awaits RunAsync.
        /// </summary>
        public Task RunAsync()
        {
            return ConfigureDeliveryEventBus();
        }
    }
}
