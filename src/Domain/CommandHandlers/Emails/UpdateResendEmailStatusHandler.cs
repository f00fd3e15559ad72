/*
 * Loads one e-mail report by id, writes the requested status and a modification time, and stores
 * it with UpdateAsync. The retry in EmailDeliveryCommandHandler sends it with Sent or Failed.
 */
using MediatR;
using Microsoft.EntityFrameworkCore;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Delivery.Domain.Commands.Emails;
using valdaRia.Delivery.Domain.Models.Constants;
using ZonedDateTime;

namespace valdaRia.Delivery.Domain.CommandHandlers.Emails;

/// <summary>
/// Sets the status of the e-mail report with the given id; a sent one is completed.
/// </summary>
public class UpdateResendEmailStatusHandler : IRequestHandler<UpdateResendEmailStatusCommand, bool>
{
    private readonly IEmailDeliveryReportRepository emailDeliveryReportRepository;

    public UpdateResendEmailStatusHandler(IEmailDeliveryReportRepository emailDeliveryReportRepository)
    {
        this.emailDeliveryReportRepository = emailDeliveryReportRepository;
    }

    public async Task<bool> Handle(UpdateResendEmailStatusCommand request, CancellationToken cancellationToken)
    {
        var report = await emailDeliveryReportRepository.GetAll().FirstOrDefaultAsync(it => it.Id == request.Id, cancellationToken);
        if (report == null)
        {
            // An unknown id answers false and changes nothing.
            return false;
        }

        report.StatusId = request.StatusId;
        report.DateModified = ZonedDateTimeHelper.Now;
        // Sent takes the same timestamp as DateModified, and any other status clears DateCompleted
        // to null.
        report.DateCompleted = request.StatusId == EmailDeliveryStatus.Sent ? report.DateModified : null;
        await emailDeliveryReportRepository.UpdateAsync(report);
        return true;
    }
}
