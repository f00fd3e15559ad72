/*
 * Read-only request pointing at one EDoc task detail by job order, account and document number,
 * with an integer status id.
 */
using valdaRia.Domain.Core.Commands;

namespace valdaRia.Delivery.Domain.Commands.EDocs;

public class UpdateEDocTaskDetailStatusCommand(string jobOrderNo, string accountNo, string documentNo, int statusId) : Command
{
    public string JobOrderNo { get; } = jobOrderNo;
    public string AccountNo { get; } = accountNo;
    public string DocumentNo { get; } = documentNo;
    public int StatusId { get; } = statusId;
}
