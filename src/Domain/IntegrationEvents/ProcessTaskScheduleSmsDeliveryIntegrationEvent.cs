/*
 * Names one job task by EtaxNo; becomes ProcessTaskScheduleSmsDeliveryCommand.
 */
using EventBus.Abstractions;

namespace valdaRia.Delivery.Domain.IntegrationEvents;

public class ProcessTaskScheduleSmsDeliveryIntegrationEvent(string etaxNo) : IntegrationEvent
{
    public string EtaxNo { get; } = etaxNo;
}
