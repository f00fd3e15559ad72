using EventBus.Abstractions;
using valdaRia.Delivery.Domain.IntegrationEvents;

namespace valdaRia.Delivery.Domain.IntegrationEventHandlers;

public class EDocIntegrationEventHandler :
    IIntegrationEventHandler<CopyFileForEDocIntegrationEvent>,
    IIntegrationEventHandler<FileForEDocCopiedIntegrationEvent>
{
    public Task Handle(CopyFileForEDocIntegrationEvent @event) => throw new NotSupportedException("EDoc delivery is not written yet.");

    public Task Handle(FileForEDocCopiedIntegrationEvent @event) => throw new NotSupportedException("EDoc delivery is not written yet.");
}
