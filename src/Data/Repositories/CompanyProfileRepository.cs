/*
 * Reads company profiles from the shared database context. GetByMainCompanyGuid returns every
 * profile whose MainCompanyGuid equals the given id, or an empty list when none does.
 */
using Microsoft.EntityFrameworkCore;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Delivery.Data.Repositories;

public class CompanyProfileRepository : ICompanyProfileRepository
{
    private readonly ValdaRiaDbContext context;

    public CompanyProfileRepository(ValdaRiaDbContext context)
    {
        this.context = context;
    }

    public Task<List<CompanyProfile>> GetByMainCompanyGuid(Guid mainCompanyGuid) => context.CompanyProfiles.Where(it => it.MainCompanyGuid == mainCompanyGuid).ToListAsync();
}
