/*
 * Pairs a company code with a URL, the same shape as PlatformSettingViewModel.
 */
namespace valdaRia.Delivery.Domain.ViewModels.SolrabexCore;

public class PlatFormSettingModel
{
    public string CompanyCode { get; set; }
    public string Url { get; set; }
}
