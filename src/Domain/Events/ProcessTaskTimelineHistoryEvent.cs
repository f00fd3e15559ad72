/*
 * Integration event naming one document of a job task with a free-text description, all read-only
 * after construction.
 */
using EventBus.Abstractions;

namespace valdaRia.Delivery.Domain.Events;

public class ProcessTaskTimelineHistoryEvent(string etaxNo, string documentNo, string description) : IntegrationEvent
{
    public string EtaxNo { get; } = etaxNo;
    public string DocumentNo { get; } = documentNo;
    public string Description { get; } = description;
}
