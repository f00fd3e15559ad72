/*
 * Certificate filter by company codes and integer statuses; both lists start null.
 */
namespace valdaRia.Core.Domain.ViewModels.ValdaRiaTone;

public class CertificateFilterStatus
{
    public List<string> CompanyCodes { get; set; }
    public List<int> Statuses { get; set; }
}
