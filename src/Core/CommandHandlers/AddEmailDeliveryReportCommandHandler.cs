using AutoMapper;
using MediatR;
using Microsoft.EntityFrameworkCore;
using valdaRia.Core.Domain.Commands;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Delivery.Domain.Models.Constants;
using valdaRia.Domain.Core.Models;
using ZonedDateTime;

namespace valdaRia.Core.Domain.CommandHandlers;

/// <summary>
/// Records a mail of a job task's document. A mail with a job order number goes out through the
/// document API's EDoc task later, so it waits; one without was already sent directly, so it is
/// completed.
/// </summary>
public class AddEmailDeliveryReportCommandHandler : IRequestHandler<AddEmailDeliveryReportCommand, bool>
{
    private readonly IJobTaskDetailRepository jobTaskDetailRepository;
    private readonly IEmailDeliveryReportRepository emailDeliveryReportRepository;
    private readonly IMapper mapper;

    public AddEmailDeliveryReportCommandHandler(IJobTaskDetailRepository jobTaskDetailRepository, IEmailDeliveryReportRepository emailDeliveryReportRepository, IMapper mapper)
    {
        this.jobTaskDetailRepository = jobTaskDetailRepository;
        this.emailDeliveryReportRepository = emailDeliveryReportRepository;
        this.mapper = mapper;
    }

    public async Task<bool> Handle(AddEmailDeliveryReportCommand request, CancellationToken cancellationToken)
    {
        var taskDetail = await jobTaskDetailRepository.GetAll().AsNoTracking()
            .FirstOrDefaultAsync(it => it.EtaxNo == request.EtaxNo && it.DocumentNo == request.DocumentNo, cancellationToken);
        if (taskDetail == null)
        {
            return false;
        }

        var report = mapper.Map<EmailDeliveryReport>(taskDetail);
        report.JobOrderNo = request.JobOrderNo;
        report.EmailAddress = request.EmailAddress;
        report.IsResend = request.IsResend;
        report.StatusId = request.JobOrderNo == null ? EmailDeliveryStatus.Sent : EmailDeliveryStatus.Waiting;
        report.DateSent = ZonedDateTimeHelper.Now;
        report.DateCompleted = report.StatusId == EmailDeliveryStatus.Sent ? report.DateSent : null;
        await emailDeliveryReportRepository.AddAsync(report);
        return true;
    }
}
