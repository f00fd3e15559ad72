namespace valdaRia.Domain.Core.Models;

/// <summary>
/// One document of a job task, keyed by EtaxNo and DocumentNo together, with type and reference
/// numbers, buyer tax number and name, phone, two email addresses, a status, a nullable RD status
/// and two dates.
/// </summary>
public class JobTaskDetail
{
    public string EtaxNo { get; set; }
    public string DocumentNo { get; set; }
    public string DocumentType { get; set; }
    public string RefDocumentNo { get; set; }
    public string ConversationId { get; set; }
    public string CompanyCode { get; set; }
    public string ProductCode { get; set; }
    /// <summary>
    /// With CompanyCode and ProductCode it forms Product's three-part key.
    /// </summary>
    public string TemplateNo { get; set; }
    public string BuyerTaxNo { get; set; }
    public string BuyerName { get; set; }
    public string SmstelNo { get; set; }
    public int StatusId { get; set; }
    public int? RdstatusId { get; set; }
    public DateTime DateCreated { get; set; }
    public DateTime DateDocument { get; set; }
    public string EmailAddress1 { get; set; }
    public string EmailAddress2 { get; set; }
}
