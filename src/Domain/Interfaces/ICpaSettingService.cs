/*
 * Fetches a CpaSetting either by seller tax number or by profile code.
 */
using valdaRia.Domain.Core.Models;

namespace valdaRia.Delivery.Domain.Interfaces;

public interface ICpaSettingService
{
    Task<CpaSetting> GetCpaSettingAsync(string sellerTaxNo);

    Task<CpaSetting> GetCpaSettingForProfileCodeAsync(string profileCode);
}
