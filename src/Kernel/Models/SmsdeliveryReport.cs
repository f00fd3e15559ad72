namespace valdaRia.Domain.Core.Models;

/// <summary>
/// Records one SMS sending: job, account, document and phone number, a status id, nullable modified
/// and completed times, a nullable success flag and a result text.
/// </summary>
public class SmsdeliveryReport
{
    public int Id { get; set; }
    public string JobOrderNo { get; set; }
    public int StatusId { get; set; }
    public DateTime? DateModified { get; set; }
    public DateTime? DateCompleted { get; set; }
    public string AccountNo { get; set; }
    public string DocumentNo { get; set; }
    public string TelNo { get; set; }
    public bool? IsSuccess { get; set; }
    public string Result { get; set; }
}
