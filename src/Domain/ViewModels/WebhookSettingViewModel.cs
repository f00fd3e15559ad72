/*
 * Names a webhook profile, its target URI and the list of events it carries.
 */
namespace valdaRia.Delivery.Domain.ViewModels;

public class WebhookSettingViewModel
{
    public string ProfileName { get; set; }
    public Uri WebHookUrl { get; set; }
    public List<WebhookEventViewModel> Events { get; set; }
}
