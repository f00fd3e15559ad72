using valdaRia.Domain.Core.Models;

namespace valdaRia.Core.Domain.Interfaces;

public interface IStorageProviderFactory
{
    /// <summary>
    /// The prefix picks the settings group. The company picks the folder within it.
    /// </summary>
    Task<IStorageProvider> CreateStorageProviderAsync(Company company, string prefix);
}
