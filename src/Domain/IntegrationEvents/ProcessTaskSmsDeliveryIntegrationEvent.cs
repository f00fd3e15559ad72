/*
 * Names one job task by EtaxNo; becomes ProcessTaskSmsDeliveryCommand.
 */
using EventBus.Abstractions;

namespace valdaRia.Delivery.Domain.IntegrationEvents;

public class ProcessTaskSmsDeliveryIntegrationEvent(string etaxNo) : IntegrationEvent
{
    public string EtaxNo { get; } = etaxNo;
}
