using valdaRia.Domain.Core.Models;

namespace valdaRia.Core.Domain.Interfaces;

public interface ICompanyRepository
{
    IQueryable<Company> GetAll();

    /// <summary>
    /// Returns null when no company has the code.
    /// </summary>
    Task<Company> GetByCompanyCode(string companyCode);

    Task<List<Company>> GetCompanyByTenantId(int tenantId);

    Task<List<Company>> GetAllCompaniesAsync();

    Task<Company> GetBySubDomain(string subDomain);
}
