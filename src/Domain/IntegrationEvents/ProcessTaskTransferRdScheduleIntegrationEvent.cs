/*
 * Names one job task by EtaxNo; becomes ProcessTaskTransferRdScheduleCommand.
 */
using EventBus.Abstractions;

namespace valdaRia.Delivery.Domain.IntegrationEvents;

public class ProcessTaskTransferRdScheduleIntegrationEvent(string etaxNo) : IntegrationEvent
{
    public string EtaxNo { get; } = etaxNo;
}
