/*
 * Holds platform settings as raw JSON text with a nullable id.
 */
namespace valdaRia.Delivery.Domain.ViewModels.SolrabexCore;

public class IntegrationDetailSettingDto
{
    public int? IntegrationDetailSettingId { get; set; }
    public string JsonPlatformSetting { get; set; }
}
