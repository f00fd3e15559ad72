using valdaRia.Domain.Core.Commands;

namespace valdaRia.Delivery.Domain.Commands.EDocs;

public class AddEDocTaskDetailCommand(string jobOrderNo, string etaxNo) : Command
{
    public string JobOrderNo { get; } = jobOrderNo;
    public string EtaxNo { get; } = etaxNo;
}
