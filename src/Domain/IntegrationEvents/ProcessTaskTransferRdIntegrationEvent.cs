/*
 * Names one job task by EtaxNo; becomes ProcessTaskTransferRdCommand.
 */
using EventBus.Abstractions;

namespace valdaRia.Delivery.Domain.IntegrationEvents;

public class ProcessTaskTransferRdIntegrationEvent(string etaxNo) : IntegrationEvent
{
    public string EtaxNo { get; } = etaxNo;
}
