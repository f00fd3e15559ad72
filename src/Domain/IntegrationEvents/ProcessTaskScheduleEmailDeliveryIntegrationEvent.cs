/*
 * Names one job task by EtaxNo; becomes ProcessTaskScheduleEmailDeliveryCommand.
 */
using EventBus.Abstractions;

namespace valdaRia.Delivery.Domain.IntegrationEvents;

public class ProcessTaskScheduleEmailDeliveryIntegrationEvent(string etaxNo) : IntegrationEvent
{
    public string EtaxNo { get; } = etaxNo;
}
