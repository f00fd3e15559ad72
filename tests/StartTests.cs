/*
 * Checks start-up: the database file exists once the fixture has started, and after StartAsync the
 * event bus hands each subscribed integration event to its handler. Handlers are swapped for
 * Recorder instances that append each event to one shared list, so the list shows what the bus
 * delivered and in which order.
 */
using EventBus.Abstractions;
using Microsoft.Extensions.DependencyInjection;
using valdaRia.Delivery.Domain.Events;
using valdaRia.Delivery.Domain.IntegrationEvents;
using valdaRia.Delivery.Domain.ViewModels.LineMessaging;
using valdaRia.Domain.Core.Enums;
using valdaRia.Domain.Core.Models;
using Xunit;

namespace valdaRia.Delivery.Tests;

[Collection("Delivery")]
public class StartTests(DeliveryFixture fixture)
{
    private static readonly IntegrationEvent[] SubscribedEvents =
    {
        new ProcessTaskDocOneIntegrationEvent("E1"),
        new ProcessTaskPrintDeliveryIntegrationEvent("E1"),
        new ResendRequestIntegrationEvent("E1", "D1", "a@x"),
        new SendLineMessageEvent(new SendLineMessageRequest(), "token"),
        new WebhookNotificationEvent("E1", "D1", WebhookEventType.EmailDelivered),
        new ProcessTaskRetryEmailDeliveryEvent("E1"),
        new FileForEDocCopiedIntegrationEvent("JO1", "A1", "D1"),
        new ProcessTaskTransferRdIntegrationEvent("E1"),
        new ProcessTaskTransferRdScheduleIntegrationEvent("E1"),
        new DocOneAccessLogDownloadIntegrationEvent("SingleDownload", "127.0.0.1", [1]),
        new DocOneAccessLogGetPdfFileIntegrationEvent("GetPdfFile", "127.0.0.1", [1]),
        new DocOneAccessLogGetFileInfoListIntegrationEvent("GetFileInfoList", "127.0.0.1", [1]),
        new ProcessTaskTransferRdCustomEvent("E1", ["D1"]),
        new UploadExternalSftpIntegrationEvent("E1"),
        new UploadEbXmlIntegrationEvent("E1", "D1"),
        new ProcessTaskTimelineHistoryEvent("E1", "D1", "Sent"),
    };

    [Fact]
    public async Task Start_creates_the_database_and_the_bus_carries_each_subscribed_event_to_its_handler()
    {
        using (var scope = fixture.Services.CreateScope())
        {
            Assert.True(await scope.ServiceProvider.GetRequiredService<ValdaRiaDbContext>().Database.CanConnectAsync());
        }
        // Start leaves the database in valdaria.db under the fixture's root folder.
        Assert.True(File.Exists(Path.Combine(fixture.Root, "valdaria.db")));

        var received = new List<IntegrationEvent>();
        var unsubscribed = new ProcessTaskEmailDeliveryIntegrationEvent("E1");
        await using var services = fixture.BuildProvider(collection =>
        {
            // One Recorder per event type is registered as that type's handler, including one for
            // ProcessTaskEmailDeliveryIntegrationEvent, which is not in the subscribed list.
            foreach (var @event in SubscribedEvents.Append(unsubscribed))
            {
                var recorder = typeof(Recorder<>).MakeGenericType(@event.GetType());
                collection.AddTransient(typeof(IIntegrationEventHandler<>).MakeGenericType(@event.GetType()), _ => Activator.CreateInstance(recorder, received));
            }
        });
        var bus = services.GetRequiredService<IEventBus>();

        // Before StartAsync nothing is subscribed on this provider's bus, so this event reaches no
        // handler.
        await bus.PublishAsync(SubscribedEvents[0]);
        Assert.Empty(received);

        await DeliveryFixture.StartAsync(services);
        // Every subscribed event plus the unsubscribed one is published. The recorded list must
        // equal the subscribed list in order, so the unsubscribed event is dropped and the one
        // published before start is not delivered late.
        foreach (var @event in SubscribedEvents.Append(unsubscribed))
        {
            await bus.PublishAsync(@event);
        }

        Assert.Equal(SubscribedEvents, received);
    }

    private class Recorder<T>(List<IntegrationEvent> received) : IIntegrationEventHandler<T> where T : IntegrationEvent
    {
        public Task Handle(T @event)
        {
            received.Add(@event);
            return Task.CompletedTask;
        }
    }
}
