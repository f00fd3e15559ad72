/*
 * Calls to the core platform for users, roles and integration settings. It covers user details by
 * a list of ids, all roles, sending a platform setting, filtering integration settings by platform
 * group, key, value and module, editing a detail setting for a user, and listing webhook settings.
 */
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Delivery.Domain.ViewModels.SolrabexCore;
using valdaRia.Domain.Core.Interfaces;

namespace valdaRia.Delivery.Domain.Interfaces.SolrabexCore;

public interface ISolrabexCoreService
{
    Task<ServiceResponseViewModel<List<UserViewModel>>> GetUserInformationList(List<string> userIds);

    Task<ServiceResponseViewModel<List<RoleViewModel>>> GetAllRole();

    Task<ServiceDataResponseViewModel> SendPlatFormSettingOpenApiValdaRiaAsync(PlatFormSettingModel platformSettingModel);

    Task<List<IntegrationSettingViewModel>> GetIntegrationSettingsByPlatformSetting(string platformGroupId, string key, string value, string moduleId);

    Task EditIntegrationDetailSetting(string userId, IntegrationDetailSettingDto detailSetting);

    Task<List<IntegrationSettingViewModel>> GetWebhookSettingsAsync();
}
