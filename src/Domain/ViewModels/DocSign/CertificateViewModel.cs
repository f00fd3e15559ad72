/*
 * Describes a certificate's company, application id and tax id, a status id with its text, and
 * validity dates, either of which may be null.
 */
namespace valdaRia.Delivery.Domain.ViewModels.DocSign;

public class CertificateViewModel
{
    public string CompanyCode { get; set; }
    public string CompanyName { get; set; }
    public int ApplicationId { get; set; }
    public string TaxId { get; set; }
    public DateTime? DateValidFrom { get; set; }
    public DateTime? DateExpired { get; set; }
    public int statusId { get; set; }
    public string StatusDescription { get; set; }
}
