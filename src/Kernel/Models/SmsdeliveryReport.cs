namespace valdaRia.Domain.Core.Models;

public class SmsdeliveryReport
{
    public int Id { get; set; }
    public string JobOrderNo { get; set; }
    public int StatusId { get; set; }
    public DateTime? DateModified { get; set; }
    public DateTime? DateCompleted { get; set; }
}
