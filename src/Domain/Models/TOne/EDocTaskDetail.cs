/*
 * Carries one e-document task detail: job, account and document identifiers, a file name, a phone
 * number, two email addresses, a completion flag, an email count and integer send type, print
 * delivery type and status ids.
 */
namespace valdaRia.Delivery.Domain.Models.TOne;

public class EDocTaskDetail
{
    public string JobOrderNo { get; set; }
    public string AccountNo { get; set; }
    public string AccountName { get; set; }
    public string DocumentNo { get; set; }
    public string FileName { get; set; }
    public string TelephoneNumber { get; set; }
    public string EmailAddress1 { get; set; }
    public string EmailAddress2 { get; set; }
    public bool IsCompleted { get; set; }
    public int EmailQty { get; set; }
    public int SendTypeId { get; set; }
    public int PrintDeliveryTypeId { get; set; }
    public int StatusId { get; set; }
}
