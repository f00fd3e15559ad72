/*
 * Looks up certificates by keyword, limited to the given status ids.
 */
using valdaRia.Delivery.Domain.ViewModels.DocSign;

namespace valdaRia.Delivery.Domain.Interfaces.Docsign;

public interface IDocSignService
{
    Task<List<CertificateViewModel>> GetCertificate(string keyword, int[] statusIds);
}
