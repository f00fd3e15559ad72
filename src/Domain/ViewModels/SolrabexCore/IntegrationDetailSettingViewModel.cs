/*
 * Holds a raw JSON settings string next to a typed PlatformSettingViewModel.
 */
namespace valdaRia.Delivery.Domain.ViewModels.SolrabexCore;

public class IntegrationDetailSettingViewModel
{
    public string JsonPlatformSetting { get; set; }
    public PlatformSettingViewModel PlatFormSetting { get; set; }
}
