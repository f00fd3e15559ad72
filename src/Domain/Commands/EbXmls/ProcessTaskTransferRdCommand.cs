/*
 * Carries the EtaxNo for which EbXmlCommandHandler publishes uploads of every eligible document.
 */
using valdaRia.Domain.Core.Commands;

namespace valdaRia.Delivery.Domain.Commands.EbXmls;

public class ProcessTaskTransferRdCommand(string etaxNo) : Command
{
    public string EtaxNo { get; } = etaxNo;
}
