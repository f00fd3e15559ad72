using MediatR;
using Microsoft.EntityFrameworkCore;
using valdaRia.Core.Domain.Commands;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Delivery.Domain.CommandHandlers;

namespace valdaRia.Core.Domain.CommandHandlers;

/// <summary>
/// Stores those of the one document's expected files (its product's WorkingFlag) that DocOne does
/// not hold yet, as ProcessTaskDocOneCommand stores a whole job task.
/// </summary>
public class FixMissingDocOneFileCommandHandler : IRequestHandler<FixMissingDocOneFileCommand, bool>
{
    private readonly IJobTaskDetailRepository jobTaskDetailRepository;
    private readonly DocOneFileStore docOneFileStore;

    public FixMissingDocOneFileCommandHandler(IJobTaskDetailRepository jobTaskDetailRepository, DocOneFileStore docOneFileStore)
    {
        this.jobTaskDetailRepository = jobTaskDetailRepository;
        this.docOneFileStore = docOneFileStore;
    }

    public async Task<bool> Handle(FixMissingDocOneFileCommand request, CancellationToken cancellationToken)
    {
        var details = await jobTaskDetailRepository.GetAll().AsNoTracking()
            .Where(it => it.EtaxNo == request.EtaxNo && it.DocumentNo == request.DocumentNo)
            .ToListAsync(cancellationToken);
        return await docOneFileStore.StoreMissingAsync(details);
    }
}
