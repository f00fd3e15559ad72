/*
 * Finds a CPA setting by its key, the industry code. FindAsync checks entities the context already
 * tracks before it queries, and gives null when none is found.
 */
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Delivery.Data.Repositories;

public class CpaSettingRepository : ICpaSettingRepository
{
    private readonly ValdaRiaDbContext context;

    public CpaSettingRepository(ValdaRiaDbContext context)
    {
        this.context = context;
    }

    public async Task<CpaSetting> GetByIdAsync(string industryCode) => await context.CpaSettings.FindAsync(industryCode);
}
