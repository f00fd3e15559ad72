/*
 * EbXmlCommandHandler limits uploads to DocumentNos, and a null list means every eligible
 * document.
 */
using valdaRia.Domain.Core.Commands;

namespace valdaRia.Delivery.Domain.Commands.EbXmls;

public class ProcessTaskTransferRdCustomCommand(string etaxNo, List<string> documentNos) : Command
{
    public string EtaxNo { get; } = etaxNo;
    public List<string> DocumentNos { get; } = documentNos;
}
