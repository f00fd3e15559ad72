namespace valdaRia.Domain.Core.Models;

/// <summary>
/// Logs one webhook call for a document: company, event type, target URL, retry count, success
/// flag, request payload, response body and error text, with a creation time and nullable HTTP
/// status code and completion time.
/// </summary>
public class WebHookActivity
{
    public int Id { get; set; }
    public string EtaxNo { get; set; }
    public string DocumentNo { get; set; }
    public string CompanyCode { get; set; }
    public string EventType { get; set; }
    public string WebhookUrl { get; set; }
    public int RetryCount { get; set; }
    public bool IsSuccess { get; set; }
    public DateTime DateCreated { get; set; }
    public DateTime? DateCompleted { get; set; }
    public string RequestPayload { get; set; }
    public string ResponseBody { get; set; }
    public int? HttpStatusCode { get; set; }
    public string ErrorMessage { get; set; }
}
