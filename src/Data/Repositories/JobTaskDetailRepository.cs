/*
 * Exposes job task details as a tracked query. SaveChangesAsync commits every pending change on
 * the shared context, not only changes to job task details.
 */
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Delivery.Data.Repositories;

public class JobTaskDetailRepository : IJobTaskDetailRepository
{
    private readonly ValdaRiaDbContext context;

    public JobTaskDetailRepository(ValdaRiaDbContext context)
    {
        this.context = context;
    }

    public IQueryable<JobTaskDetail> GetAll() => context.JobTaskDetails;

    public Task SaveChangesAsync() => context.SaveChangesAsync();
}
