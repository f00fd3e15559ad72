/*
 * The direct and scheduled commands share DeliverAsync, which calls
 * EDocDelivery.DeliverThroughEDocTaskAsync with DeliveryType.Email and HasPdfAsync as the filter.
 * It then copies each returned detail's PDF and sends an AddEmailDeliveryReportCommand through the
 * mediator bus. The retry path works from e-mail reports instead. Failed reports are read without
 * tracking and mailed again through IJobTaskDetailService. Each report's new status is written by
 * a separate UpdateResendEmailStatusCommand keyed by report id.
 */
using MediatR;
using Microsoft.EntityFrameworkCore;
using valdaRia.Core.Domain.Commands;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Delivery.Domain.Commands.Emails;
using valdaRia.Delivery.Domain.Interfaces;
using valdaRia.Delivery.Domain.Models.Constants;
using valdaRia.Domain.Core.Bus;

namespace valdaRia.Delivery.Domain.CommandHandlers.Emails;

/// <summary>
/// Hands the job task's documents whose PDF is found to its e-mail EDoc task, copies each PDF for
/// it and reports each mail as waiting; a retry mails the failed ones again directly.
/// </summary>
public class EmailDeliveryCommandHandler :
    IRequestHandler<ProcessTaskEmailDeliveryCommand, bool>,
    IRequestHandler<ProcessTaskScheduleEmailDeliveryCommand, bool>,
    IRequestHandler<ProcessTaskRetryEmailDeliveryCommamd, bool>
{
    private readonly EDocDelivery eDocDelivery;
    private readonly IMediatorHandler bus;
    private readonly IEmailDeliveryReportRepository emailDeliveryReportRepository;
    private readonly IJobTaskDetailService jobTaskDetailService;

    public EmailDeliveryCommandHandler(EDocDelivery eDocDelivery, IMediatorHandler bus, IEmailDeliveryReportRepository emailDeliveryReportRepository, IJobTaskDetailService jobTaskDetailService)
    {
        this.eDocDelivery = eDocDelivery;
        this.bus = bus;
        this.emailDeliveryReportRepository = emailDeliveryReportRepository;
        this.jobTaskDetailService = jobTaskDetailService;
    }

    public Task<bool> Handle(ProcessTaskEmailDeliveryCommand request, CancellationToken cancellationToken) => DeliverAsync(request.EtaxNo);

    public Task<bool> Handle(ProcessTaskScheduleEmailDeliveryCommand request, CancellationToken cancellationToken) => DeliverAsync(request.EtaxNo);

    public async Task<bool> Handle(ProcessTaskRetryEmailDeliveryCommamd request, CancellationToken cancellationToken)
    {
        // The reports are not tracked because no change is made to them here, and every status
        // change goes through the command on the bus.
        var failedReports = await emailDeliveryReportRepository.GetAll().AsNoTracking()
            .Where(it => it.EtaxNo == request.EtaxNo && it.StatusId == EmailDeliveryStatus.Failed)
            .ToListAsync(cancellationToken);

        // Starting at true means a job task with no failed reports answers true.
        var allSent = true;
        foreach (var report in failedReports)
        {
            var sent = await jobTaskDetailService.SendDocumentToBuyer(report.EtaxNo, report.DocumentNo, report.EmailAddress, resendRequested: true);
            // Every report gets an update, so one that fails again is written as Failed with a
            // fresh modification time. With three reports where the second fails, they become
            // Sent, Failed, Sent and the answer is false.
            await bus.SendCommand(new UpdateResendEmailStatusCommand(report.Id, sent ? EmailDeliveryStatus.Sent : EmailDeliveryStatus.Failed));
            allSent &= sent;
        }
        return allSent;
    }

    private async Task<bool> DeliverAsync(string etaxNo)
    {
        // A null result, meaning nothing could be handed over, answers false before any copy or
        // report.
        var delivery = await eDocDelivery.DeliverThroughEDocTaskAsync(etaxNo, DeliveryType.Email, eDocDelivery.HasPdfAsync);
        if (delivery == null)
        {
            return false;
        }

        foreach (var taskDetail in delivery.TaskDetails)
        {
            await eDocDelivery.CopyPdfAsync(delivery, taskDetail);
            // The PDF is copied before the report is added, and the report carries the EDoc task's
            // job order number.
            await bus.SendCommand(new AddEmailDeliveryReportCommand(etaxNo, taskDetail.DocumentNo, taskDetail.EmailAddress1, false, jobOrderNo: delivery.JobOrderNo));
        }
        return true;
    }
}
