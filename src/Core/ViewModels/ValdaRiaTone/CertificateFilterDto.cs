/*
 * Certificate filter by company codes; the list starts null, not empty.
 */
namespace valdaRia.Core.Domain.ViewModels.ValdaRiaTone;

public class CertificateFilterDto
{
    public List<string> CompanyCodes { get; set; }
}
