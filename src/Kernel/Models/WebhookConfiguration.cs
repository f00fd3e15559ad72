namespace valdaRia.Domain.Core.Models;

/// <summary>
/// One company's webhook URL, with its events kept as one JSON string.
/// </summary>
public class WebhookConfiguration
{
    public int Id { get; set; }
    public string CompanyCode { get; set; }
    public string WebhookUrl { get; set; }
    public string EventsJson { get; set; }
}
