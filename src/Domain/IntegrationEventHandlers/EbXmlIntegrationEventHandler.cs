/*
 * Turns each UploadEbXmlIntegrationEvent taken from the event bus into an UploadEbXmlCommand sent
 * through the mediator bus, passing on only its EtaxNo and DocumentNo and returning the send's
 * task.
 */
using EventBus.Abstractions;
using valdaRia.Delivery.Domain.Commands.EbXmls;
using valdaRia.Delivery.Domain.IntegrationEvents;
using valdaRia.Domain.Core.Bus;

namespace valdaRia.Delivery.Domain.IntegrationEventHandlers;

public class EbXmlIntegrationEventHandler : IIntegrationEventHandler<UploadEbXmlIntegrationEvent>
{
    private readonly IMediatorHandler bus;

    public EbXmlIntegrationEventHandler(IMediatorHandler bus)
    {
        this.bus = bus;
    }

    public Task Handle(UploadEbXmlIntegrationEvent @event) => bus.SendCommand(new UploadEbXmlCommand(@event.EtaxNo, @event.DocumentNo));
}
