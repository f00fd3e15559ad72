/*
 * Read-only request carrying only a job task's EtaxNo, set through the primary constructor.
 */
using valdaRia.Domain.Core.Commands;

namespace valdaRia.Delivery.Domain.Commands.DocOne;

public class ProcessTaskDocOneCommand(string etaxNo) : Command
{
    public string EtaxNo { get; } = etaxNo;
}
