/*
 * Wraps a list of IntegrationDetailSettingViewModel entries and nothing more.
 */
namespace valdaRia.Delivery.Domain.ViewModels.SolrabexCore;

public class IntegrationSettingViewModel
{
    public List<IntegrationDetailSettingViewModel> IntegrationDetailSettings { get; set; }
}
