/*
 * Turns each UploadExternalSftpIntegrationEvent from the event bus into an
 * UploadExternalSftpCommand sent through the mediator bus, carrying only the EtaxNo; the returned
 * task is the send itself, so its failures reach the caller.
 */
using EventBus.Abstractions;
using valdaRia.Delivery.Domain.Commands.ExternalSftp;
using valdaRia.Delivery.Domain.IntegrationEvents;
using valdaRia.Domain.Core.Bus;

namespace valdaRia.Delivery.Domain.IntegrationEventHandlers;

public class ExternalSftpIntegrationEventHandler : IIntegrationEventHandler<UploadExternalSftpIntegrationEvent>
{
    private readonly IMediatorHandler bus;

    public ExternalSftpIntegrationEventHandler(IMediatorHandler bus)
    {
        this.bus = bus;
    }

    public Task Handle(UploadExternalSftpIntegrationEvent @event) => bus.SendCommand(new UploadExternalSftpCommand(@event.EtaxNo));
}
