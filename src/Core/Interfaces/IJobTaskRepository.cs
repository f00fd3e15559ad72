using valdaRia.Domain.Core.Models;

namespace valdaRia.Core.Domain.Interfaces;

public interface IJobTaskRepository
{
    /// <summary>
    /// EtaxNo is the job task's key. Returns null when it is absent.
    /// </summary>
    Task<JobTask> GetByIdAsync(string etaxNo);
}
