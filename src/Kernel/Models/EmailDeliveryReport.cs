namespace valdaRia.Domain.Core.Models;

/// <summary>
/// Records one email sending of a document: task and document identifiers, target address, a resend
/// flag, a status id, and sent, modified and completed times, each of which may be null.
/// </summary>
public class EmailDeliveryReport
{
    public int Id { get; set; }
    public string EtaxNo { get; set; }
    public string DocumentNo { get; set; }
    public string JobOrderNo { get; set; }
    public DateTime? DateSent { get; set; }
    public DateTime? DateModified { get; set; }
    public DateTime? DateCompleted { get; set; }
    public string EmailAddress { get; set; }
    public bool IsResend { get; set; }
    public int StatusId { get; set; }
}
