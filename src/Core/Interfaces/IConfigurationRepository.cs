using valdaRia.Core.Domain.Models.Enums;

namespace valdaRia.Core.Domain.Interfaces;

public interface IConfigurationRepository
{
    /// <summary>
    /// Returns null when no configuration row has the id.
    /// </summary>
    Task<string> GetValueByIdAsync(ConfigType id);
}
