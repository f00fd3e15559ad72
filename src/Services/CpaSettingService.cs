/*
 * Resolves the CPA setting for a seller tax number: it finds the trader registration, takes the
 * last two characters of its profile code as an industry code, and loads the setting under that
 * id. Settings that are found are cached in memory per tax number.
 */
namespace valdaRia.Delivery.Application.Services;

using System;
using System.Threading.Tasks;
using valdaRia.Delivery.Domain.Interfaces;
using Microsoft.Extensions.Caching.Memory;
using valdaRia.Domain.Core.Interfaces;
using valdaRia.Domain.Core.Models;
using Exceptionless;

public class CpaSettingService : ICpaSettingService
{
    private readonly IMemoryCache memoryCache;
    private readonly valdaRia.Core.Domain.Interfaces.ICpaSettingRepository cpaSettingRepository;
    private readonly valdaRia.Core.Domain.Interfaces.ITraderRegistrationRepository traderRegistrationRepository;

    public CpaSettingService(
        IMemoryCache memoryCache,
        valdaRia.Core.Domain.Interfaces.ICpaSettingRepository cpaSettingRepository,
        valdaRia.Core.Domain.Interfaces.ITraderRegistrationRepository traderRegistrationRepository)
    {
        this.memoryCache = memoryCache;
        this.cpaSettingRepository = cpaSettingRepository;
        this.traderRegistrationRepository = traderRegistrationRepository;
    }

    public async Task<CpaSetting?> GetCpaSettingAsync(string sellerTaxNo)
    {
        var cacheKey = GetCacheKey(sellerTaxNo);
        // The key uses the full tax number, so "1234567890123" and "1234567890123-1" are cached
        // separately even though both resolve through the same 13-character id.
        if (memoryCache.TryGetValue(cacheKey, out CpaSetting? cpaSetting))
        {
            return cpaSetting;
        }

        // Throws if the number is shorter than 13 characters.
        sellerTaxNo = sellerTaxNo.Substring(0, 13);
        TraderRegistration? traderRegistration =
            await traderRegistrationRepository.GetTraderRegistrationByTaxId(sellerTaxNo);

        if (traderRegistration == null)
        {
            return null;
        }
        var profileCode = traderRegistration.ProfileCode;
        // Takes the last two characters, so profile code "AB1234" gives "34"; a code shorter than
        // two characters throws.
        var industryCode = profileCode[^2..];

        cpaSetting = await cpaSettingRepository.GetByIdAsync(industryCode);
        if (cpaSetting != null)
        {   
            // Only settings that are found get cached, with no expiry, so a miss queries both
            // repositories again on every call.
            memoryCache.Set(cacheKey, cpaSetting);
        }

        return cpaSetting;
    }

    private static string GetCacheKey(string sellerTaxNo)
    {
        return $"{nameof(CpaSetting)}:{sellerTaxNo}";
    }

    public Task<CpaSetting?> GetCpaSettingForProfileCodeAsync(string profileCode)
    {
        // Uses the same two-character derivation, but reads the repository directly with no
        // caching.
        var industryCode = profileCode[^2..];
        return cpaSettingRepository.GetByIdAsync(industryCode);
    }
}
