using valdaRia.Domain.Core.Models;

namespace valdaRia.Core.Domain.Interfaces;

public interface ICompanyProfileRepository
{
    /// <summary>
    /// All profiles under one main company. The list is empty when there are none.
    /// </summary>
    Task<List<CompanyProfile>> GetByMainCompanyGuid(Guid mainCompanyGuid);
}
