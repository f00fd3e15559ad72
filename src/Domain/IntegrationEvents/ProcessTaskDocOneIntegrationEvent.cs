/*
 * Names one job task by EtaxNo; becomes ProcessTaskDocOneCommand.
 */
using EventBus.Abstractions;

namespace valdaRia.Delivery.Domain.IntegrationEvents;

public class ProcessTaskDocOneIntegrationEvent(string etaxNo) : IntegrationEvent
{
    public string EtaxNo { get; } = etaxNo;
}
