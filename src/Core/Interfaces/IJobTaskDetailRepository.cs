using valdaRia.Domain.Core.Models;

namespace valdaRia.Core.Domain.Interfaces;

public interface IJobTaskDetailRepository
{
    IQueryable<JobTaskDetail> GetAll();

    /// <summary>
    /// Saves the changes made to tracked rows read through GetAll.
    /// </summary>
    Task SaveChangesAsync();
}
