/*
 * Reports whether a company's document created at dateCreated must be signed again.
 */
namespace valdaRia.Delivery.Domain.Interfaces.Docsign;

public interface ICertificateService
{
    Task<bool> IsNeedReSignAsync(string companyCode, DateTime dateCreated);
}
