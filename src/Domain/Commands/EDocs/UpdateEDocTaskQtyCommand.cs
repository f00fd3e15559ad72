/*
 * Read-only request with a job order number, a quantity increment and a type given as a string,
 * not a DeliveryType.
 */
using valdaRia.Domain.Core.Commands;

namespace valdaRia.Delivery.Domain.Commands.EDocs;

public class UpdateEDocTaskQtyCommand(string jobOrderNo, int incrementalQty, string type) : Command
{
    public string JobOrderNo { get; } = jobOrderNo;
    public int IncrementalQty { get; } = incrementalQty;
    public string Type { get; } = type;
}
