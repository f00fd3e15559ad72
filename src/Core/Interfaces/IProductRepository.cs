using valdaRia.Domain.Core.Models;

namespace valdaRia.Core.Domain.Interfaces;

public interface IProductRepository
{
    Task<List<Product>> GetProductByCompany(string companyCode);

    /// <summary>
    /// Returns null unless one product matches all three values.
    /// </summary>
    Task<Product> GetProductDetailByCompany(string productCode, string companyCode, string templateNo);
}
