using MediatR;
using Microsoft.EntityFrameworkCore;
using valdaRia.Core.Domain.Commands;
using valdaRia.Delivery.Domain.Models.Constants;
using valdaRia.Domain.Core.Models;
using ZonedDateTime;

namespace valdaRia.Core.Domain.CommandHandlers;

/// <summary>
/// Gives the SMS delivery report rows of the message the gateway's result and finishes them.
/// </summary>
public class UpdateSmsDeliveryReportCommandHandler : IRequestHandler<UpdateSmsDeliveryReportCommand, bool>
{
    private readonly ValdaRiaDbContext valdaRiaDbContext;

    public UpdateSmsDeliveryReportCommandHandler(ValdaRiaDbContext valdaRiaDbContext)
    {
        this.valdaRiaDbContext = valdaRiaDbContext;
    }

    public async Task<bool> Handle(UpdateSmsDeliveryReportCommand request, CancellationToken cancellationToken)
    {
        // All four values must match. Every matching row gets the same result.
        var reports = await valdaRiaDbContext.SmsdeliveryReports
            .Where(it => it.JobOrderNo == request.JobOrderNo && it.AccountNo == request.AccountNo && it.DocumentNo == request.DocumentNo && it.TelNo == request.TelNo)
            .ToListAsync(cancellationToken);
        foreach (var report in reports)
        {
            report.IsSuccess = request.IsSuccess;
            report.Result = request.Result;
            report.StatusId = SmsDeliveryReportStatus.Finished;
            // DateModified and DateCompleted get the same instant.
            report.DateModified = report.DateCompleted = ZonedDateTimeHelper.Now;
        }
        // One save covers all rows. It runs even when nothing matched.
        await valdaRiaDbContext.SaveChangesAsync(cancellationToken);
        // Returns false when no row matched.
        return reports.Any();
    }
}
