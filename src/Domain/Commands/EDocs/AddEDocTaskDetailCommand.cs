/*
 * Read-only request with a job order number, a job task's EtaxNo and a list of its document
 * numbers.
 */
using valdaRia.Domain.Core.Commands;

namespace valdaRia.Delivery.Domain.Commands.EDocs;

public class AddEDocTaskDetailCommand(string jobOrderNo, string etaxNo, List<string> documentNos) : Command
{
    public string JobOrderNo { get; } = jobOrderNo;
    public string EtaxNo { get; } = etaxNo;
    public List<string> DocumentNos { get; } = documentNos;
}
