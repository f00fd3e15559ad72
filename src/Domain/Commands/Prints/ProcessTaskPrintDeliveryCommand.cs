/*
 * Carries the EtaxNo that PrintDeliveryCommandHandler hands to the print EDoc task.
 */
using valdaRia.Domain.Core.Commands;

namespace valdaRia.Delivery.Domain.Commands.Prints;

public class ProcessTaskPrintDeliveryCommand(string etaxNo) : Command
{
    public string EtaxNo { get; } = etaxNo;
}
