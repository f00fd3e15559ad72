/*
 * Each of the three Handle overloads copies AccessType, IpAddress and DocIds unchanged into the
 * matching command and sends it through the mediator bus. It returns that send's task, so a
 * failure surfaces to whatever awaits the handler.
 */
using EventBus.Abstractions;
using valdaRia.Delivery.Domain.Commands.DocOne;
using valdaRia.Delivery.Domain.IntegrationEvents;
using valdaRia.Domain.Core.Bus;

namespace valdaRia.Delivery.Domain.IntegrationEventHandlers;

/// <summary>
/// Passes each DocOne access-log event on as the command of the same name.
/// </summary>
public class DocOneAccessLogIntegrationEventHandler :
    IIntegrationEventHandler<DocOneAccessLogDownloadIntegrationEvent>,
    IIntegrationEventHandler<DocOneAccessLogGetFileInfoListIntegrationEvent>,
    IIntegrationEventHandler<DocOneAccessLogGetPdfFileIntegrationEvent>
{
    private readonly IMediatorHandler bus;

    public DocOneAccessLogIntegrationEventHandler(IMediatorHandler bus)
    {
        this.bus = bus;
    }

    /// <summary>
    /// The command's DocIds property is assigned the event's list directly, so both refer to the
    /// same list object.
    /// </summary>
    public Task Handle(DocOneAccessLogDownloadIntegrationEvent @event) => bus.SendCommand(new DocOneAccessLogDownloadCommand(@event.AccessType, @event.IpAddress, @event.DocIds));

    public Task Handle(DocOneAccessLogGetFileInfoListIntegrationEvent @event) => bus.SendCommand(new DocOneAccessLogGetFileInfoListCommand(@event.AccessType, @event.IpAddress, @event.DocIds));

    public Task Handle(DocOneAccessLogGetPdfFileIntegrationEvent @event) => bus.SendCommand(new DocOneAccessLogGetPdfFileCommand(@event.AccessType, @event.IpAddress, @event.DocIds));
}
