using valdaRia.Domain.Core.Models;

namespace valdaRia.Core.Domain.Interfaces;

public interface IWebHookActivityRepository
{
    /// <summary>
    /// Empty when the job task is unknown or its company has no configurations.
    /// </summary>
    Task<List<WebhookConfiguration>> GetByEtaxNoAsync(string etaxNo);

    Task AddAsync(WebHookActivity activity);
}
