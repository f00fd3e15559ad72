using valdaRia.Domain.Core.Commands;

namespace valdaRia.Delivery.Domain.Commands.Emails;

public class UpdateResendEmailStatusCommand(string etaxNo, string documentNo, int statusId) : Command
{
    public string EtaxNo { get; } = etaxNo;
    public string DocumentNo { get; } = documentNo;
    public int StatusId { get; } = statusId;
}
