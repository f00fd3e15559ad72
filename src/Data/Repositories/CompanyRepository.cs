/*
 * Reads companies from the database context, either as an open query or by code, tenant or
 * subdomain. The single-company lookups return the first match or null, and the list lookups
 * return an empty list when nothing matches. GetAll runs no query until the caller enumerates it.
 */
using Microsoft.EntityFrameworkCore;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Delivery.Data.Repositories;

public class CompanyRepository : ICompanyRepository
{
    private readonly ValdaRiaDbContext context;

    public CompanyRepository(ValdaRiaDbContext context)
    {
        this.context = context;
    }

    public IQueryable<Company> GetAll() => context.Companies;

    public Task<Company> GetByCompanyCode(string companyCode) => context.Companies.FirstOrDefaultAsync(it => it.CompanyCode == companyCode);

    public Task<List<Company>> GetCompanyByTenantId(int tenantId) => context.Companies.Where(it => it.TenantId == tenantId).ToListAsync();

    public Task<List<Company>> GetAllCompaniesAsync() => context.Companies.ToListAsync();

    public Task<Company> GetBySubDomain(string subDomain) => context.Companies.FirstOrDefaultAsync(it => it.SubDomain == subDomain);
}
