/*
 * One SMS sent for a job order document: the phone number, when it was sent and by whom, whether
 * it was sent automatically, the gateway transaction id and the credits used.
 */
namespace valdaRia.Delivery.Domain.Models.TOne;

public class EDocSmsreport
{
    public string JobOrderNo { get; set; }
    public string AccountNo { get; set; }
    public string DocumentNo { get; set; }
    public bool IsSentByAuto { get; set; }
    public string TelNo { get; set; }
    public DateTime DateSent { get; set; }
    public string SentBy { get; set; }
    public string TransactionId { get; set; }
    public int Credit { get; set; }
    public string Result { get; set; }
    /// <summary>
    /// DateResult and IsSuccess are nullable, so a row can exist before any result is known.
    /// </summary>
    public DateTime? DateResult { get; set; }
    public bool? IsSuccess { get; set; }
}
