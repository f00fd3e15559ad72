using valdaRia.Domain.Core.Models;

namespace valdaRia.Core.Domain.Interfaces;

public interface ICpaSettingRepository
{
    /// <summary>
    /// The industry code is the key. Returns null when it is absent.
    /// </summary>
    Task<CpaSetting> GetByIdAsync(string industryCode);
}
