/*
 * Report id and new status id, which UpdateResendEmailStatusHandler applies to one e-mail report.
 */
using valdaRia.Domain.Core.Commands;

namespace valdaRia.Delivery.Domain.Commands.Emails;

public class UpdateResendEmailStatusCommand(int id, int statusId) : Command
{
    public int Id { get; } = id;
    public int StatusId { get; } = statusId;
}
