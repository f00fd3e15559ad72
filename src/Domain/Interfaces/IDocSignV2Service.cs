/*
 * Reads company certificates and exports one company's certificate report as an xlsx stream.
 */
using valdaRia.Domain.Core.ViewModels;

namespace valdaRia.Delivery.Domain.Interfaces;

public interface IDocSignV2Service
{
    Task<ResponseMessage> GetCompanyCertificateAsync();

    Task<Stream> GetCertificateXlsx(string companyCode, ReportQueryXlsx request);
}
