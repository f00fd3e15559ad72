/*
 * Same EtaxNo payload as the plain transfer command, and EbXmlCommandHandler handles it the same
 * way.
 */
using valdaRia.Domain.Core.Commands;

namespace valdaRia.Delivery.Domain.Commands.EbXmls;

public class ProcessTaskTransferRdScheduleCommand(string etaxNo) : Command
{
    public string EtaxNo { get; } = etaxNo;
}
