/*
 * Works apart from the EDoc task: the job task must exist, then each finished detail with an
 * e-mail address is passed to IJobTaskDetailService.SendDocumentToBuyer one by one. A success adds
 * an e-mail report through the mediator bus, and a failure only clears the answer flag.
 */
using MediatR;
using Microsoft.EntityFrameworkCore;
using valdaRia.Core.Domain.Commands;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Delivery.Domain.Commands.Emails;
using valdaRia.Delivery.Domain.Interfaces;
using valdaRia.Domain.Core.Bus;

namespace valdaRia.Delivery.Domain.CommandHandlers.Emails;

/// <summary>
/// Mails each finished document of the job task directly to its buyer's address and reports
/// each mail sent; answers whether all were sent, false for a job task that does not exist.
/// </summary>
public class SendAllEmailHandler : IRequestHandler<SendAllEmailCommand, bool>
{
    private readonly IJobTaskRepository jobTaskRepository;
    private readonly IJobTaskDetailRepository jobTaskDetailRepository;
    private readonly IJobTaskDetailService jobTaskDetailService;
    private readonly IMediatorHandler bus;

    public SendAllEmailHandler(IJobTaskRepository jobTaskRepository, IJobTaskDetailRepository jobTaskDetailRepository, IJobTaskDetailService jobTaskDetailService, IMediatorHandler bus)
    {
        this.jobTaskRepository = jobTaskRepository;
        this.jobTaskDetailRepository = jobTaskDetailRepository;
        this.jobTaskDetailService = jobTaskDetailService;
        this.bus = bus;
    }

    public async Task<bool> Handle(SendAllEmailCommand request, CancellationToken cancellationToken)
    {
        if (await jobTaskRepository.GetByIdAsync(request.EtaxNo) == null)
        {
            return false;
        }

        // Only a null address is left out, and an empty string still reaches SendDocumentToBuyer.
        var taskDetails = await jobTaskDetailRepository.GetAll().AsNoTracking()
            .Where(it => it.EtaxNo == request.EtaxNo && it.StatusId == 9999 && it.EmailAddress1 != null)
            .ToListAsync(cancellationToken);

        var allSent = true;
        foreach (var taskDetail in taskDetails)
        {
            if (await jobTaskDetailService.SendDocumentToBuyer(taskDetail.EtaxNo, taskDetail.DocumentNo, taskDetail.EmailAddress1))
            {
                // No report is made for a failed mail, so the retry path, which reads Failed
                // reports, never sees it. No job order number is passed here, unlike the EDoc
                // route.
                await bus.SendCommand(new AddEmailDeliveryReportCommand(taskDetail.EtaxNo, taskDetail.DocumentNo, taskDetail.EmailAddress1, false));
            }
            else
            {
                // The loop goes on after a failure, so one bad address does not stop the rest.
                allSent = false;
            }
        }
        return allSent;
    }
}
