/*
 * Reads the products of a company. GetProductByCompany lists every product of one company code.
 * GetProductDetailByCompany finds one product by its composite key, passing company code, product
 * code and template number in that order, which must match the order of Product's configured key.
 */
using Microsoft.EntityFrameworkCore;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Delivery.Data.Repositories;

public class ProductRepository : IProductRepository
{
    private readonly ValdaRiaDbContext context;

    public ProductRepository(ValdaRiaDbContext context)
    {
        this.context = context;
    }

    public Task<List<Product>> GetProductByCompany(string companyCode) => context.Products.Where(it => it.CompanyCode == companyCode).ToListAsync();

    public async Task<Product> GetProductDetailByCompany(string productCode, string companyCode, string templateNo) => await context.Products.FindAsync(companyCode, productCode, templateNo);
}
