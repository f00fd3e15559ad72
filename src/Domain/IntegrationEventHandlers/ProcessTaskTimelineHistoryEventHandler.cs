using EventBus.Abstractions;
using valdaRia.Delivery.Domain.Events;

namespace valdaRia.Delivery.Domain.IntegrationEventHandlers;

public class ProcessTaskTimelineHistoryEventHandler : IIntegrationEventHandler<ProcessTaskTimelineHistoryEvent>
{
    public Task Handle(ProcessTaskTimelineHistoryEvent @event) => throw new NotSupportedException("Timeline history is not written yet.");
}
