/*
 * Published after File.Copy puts the file in the EDoc folder; its job order, account and document
 * numbers pick the task detail to mark.
 */
using EventBus.Abstractions;

namespace valdaRia.Delivery.Domain.IntegrationEvents;

public class FileForEDocCopiedIntegrationEvent(string jobOrderNo, string accountNo, string documentNo) : IntegrationEvent
{
    public string JobOrderNo { get; } = jobOrderNo;
    public string AccountNo { get; } = accountNo;
    public string DocumentNo { get; } = documentNo;
}
