/*
 * Integration event with the same single EtaxNo payload as ProcessTaskRetryEmailDeliveryCommamd.
 */
using EventBus.Abstractions;

namespace valdaRia.Delivery.Domain.Events;

public class ProcessTaskRetryEmailDeliveryEvent(string etaxNo) : IntegrationEvent
{
    public string EtaxNo { get; } = etaxNo;
}
