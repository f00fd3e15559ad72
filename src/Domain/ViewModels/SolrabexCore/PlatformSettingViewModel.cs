/*
 * Pairs a company code with a URL string.
 */
namespace valdaRia.Delivery.Domain.ViewModels.SolrabexCore;

public class PlatformSettingViewModel
{
    public string CompanyCode { get; set; }
    public string Url { get; set; }
}
