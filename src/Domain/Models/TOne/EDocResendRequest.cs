/*
 * A recorded resend request. It names the job order, account and document to send again, the
 * e-mail address to send to, when it was asked for and by whom, and the mail server id.
 */
namespace valdaRia.Delivery.Domain.Models.TOne;

public class EDocResendRequest
{
    public string AccountNo { get; set; }
    public string DocumentNo { get; set; }
    public string EmailAddress { get; set; }
    public string JobOrderNo { get; set; }
    public DateTime DateRequested { get; set; }
    public string RequestBy { get; set; }
    public string RequestByUsername { get; set; }
    public int MailServerId { get; set; }
}
