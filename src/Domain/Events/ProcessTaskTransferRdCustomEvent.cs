/*
 * Integration event with the same EtaxNo and DocumentNos payload as
 * ProcessTaskTransferRdCustomCommand.
 */
using EventBus.Abstractions;

namespace valdaRia.Delivery.Domain.Events;

public class ProcessTaskTransferRdCustomEvent(string etaxNo, List<string> documentNos) : IntegrationEvent
{
    public string EtaxNo { get; } = etaxNo;
    public List<string> DocumentNos { get; } = documentNos;
}
