/*
 * Finds a job task by its key, the e-tax number, through FindAsync, which gives null when no such
 * task exists.
 */
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Delivery.Data.Repositories;

public class JobTaskRepository : IJobTaskRepository
{
    private readonly ValdaRiaDbContext context;

    public JobTaskRepository(ValdaRiaDbContext context)
    {
        this.context = context;
    }

    public async Task<JobTask> GetByIdAsync(string etaxNo) => await context.JobTasks.FindAsync(etaxNo);
}
