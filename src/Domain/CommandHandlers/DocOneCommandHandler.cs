/*
 * Handles DocOne commands through MediatR. The three access-log commands share one path: each
 * document id gets its own log row, inserted through the document API and stamped with the current
 * time. The task command reads the job task's finished documents without tracking and hands them
 * to DocOneFileStore, which copies their files and registers them.
 */
using MediatR;
using Microsoft.EntityFrameworkCore;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Delivery.Domain.Commands.DocOne;
using valdaRia.Delivery.Domain.Interfaces;
using valdaRia.Delivery.Domain.Models.TOne;
using ZonedDateTime;

namespace valdaRia.Delivery.Domain.CommandHandlers;

public class DocOneCommandHandler :
    IRequestHandler<DocOneAccessLogDownloadCommand, bool>,
    IRequestHandler<DocOneAccessLogGetFileInfoListCommand, bool>,
    IRequestHandler<DocOneAccessLogGetPdfFileCommand, bool>,
    IRequestHandler<ProcessTaskDocOneCommand, bool>
{
    private readonly IETaxGoToneService valdaRiaToneService;
    private readonly IJobTaskDetailRepository jobTaskDetailRepository;
    private readonly DocOneFileStore docOneFileStore;

    public DocOneCommandHandler(IETaxGoToneService valdaRiaToneService, IJobTaskDetailRepository jobTaskDetailRepository, DocOneFileStore docOneFileStore)
    {
        this.valdaRiaToneService = valdaRiaToneService;
        this.jobTaskDetailRepository = jobTaskDetailRepository;
        this.docOneFileStore = docOneFileStore;
    }

    public Task<bool> Handle(DocOneAccessLogDownloadCommand request, CancellationToken cancellationToken) => InsertLogsAsync(request.AccessType, request.IpAddress, request.DocIds);

    public Task<bool> Handle(DocOneAccessLogGetFileInfoListCommand request, CancellationToken cancellationToken) => InsertLogsAsync(request.AccessType, request.IpAddress, request.DocIds);

    public Task<bool> Handle(DocOneAccessLogGetPdfFileCommand request, CancellationToken cancellationToken) => InsertLogsAsync(request.AccessType, request.IpAddress, request.DocIds);

    /// <summary>
    /// Stores the finished (9999) documents of the job task in DocOne.
    /// </summary>
    public async Task<bool> Handle(ProcessTaskDocOneCommand request, CancellationToken cancellationToken)
    {
        // Read only: the details are passed on and never updated, so no tracking is needed. An
        // empty result still reaches StoreAsync, which then returns true.
        var details = await jobTaskDetailRepository.GetAll().AsNoTracking()
            .Where(it => it.EtaxNo == request.EtaxNo && it.StatusId == 9999)
            .ToListAsync(cancellationToken);
        return await docOneFileStore.StoreAsync(details);
    }

    /// <summary>
    /// One access log per document id.
    /// </summary>
    private async Task<bool> InsertLogsAsync(string accessType, string ipAddress, List<int> docIds)
    {
        var inserted = true;
        // Ids are sent one at a time, in list order; an empty list inserts nothing and returns
        // true.
        foreach (var docId in docIds)
        {
            var log = await valdaRiaToneService.InsertDocOneLog(new DocOneAccessLog { DocId = docId, Action = accessType, IpAddress = ipAddress, DateAccess = ZonedDateTimeHelper.Now });
            // &= does not stop early: with ids 1, 2 and 3 and a null log for 2, all three are
            // still sent and the result is false.
            inserted &= log != null;
        }
        return inserted;
    }
}
