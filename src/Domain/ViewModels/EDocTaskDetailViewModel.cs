/*
 * Carries one task document's account, document number, name and creation date as text, trade
 * date, file and product names, phone, two email addresses, and an untyped Custom object that can
 * hold any shape.
 */
namespace valdaRia.Delivery.Domain.ViewModels;

public class EDocTaskDetailViewModel
{
    public string AccountNo { get; set; }
    public string AccountName { get; set; }
    public string DocumentNo { get; set; }
    public string DocumentName { get; set; }
    public string DocumentCreationDate { get; set; }
    public DateTime DateTraded { get; set; }
    public string FileName { get; set; }
    public string ProductName { get; set; }
    public string TelephoneNumber { get; set; }
    public string EmailAddress1 { get; set; }
    public string EmailAddress2 { get; set; }
    public object Custom { get; set; }
}
