namespace valdaRia.Domain.Core.Models;

/// <summary>
/// One product row keyed by company code, product code and template number together, with nullable
/// active and DocOne flags, paths, a PDF name format, delivery setting flags and nullable SMS
/// template and sender ids.
/// </summary>
public class Product
{
    public string CompanyCode { get; set; }
    public string ProductCode { get; set; }
    public string TemplateNo { get; set; }
    public bool? IsActive { get; set; }
    public bool? IsDocOne { get; set; }
    public int WorkingFlag { get; set; }
    public string OutputPath { get; set; }
    public string BasePath { get; set; }
    public string PdfNameFormat { get; set; }
    public CustomDeliverySettings CustomDeliverySetting { get; set; }
    public int? SmsTemplateId { get; set; }
    public int? SmsSenderId { get; set; }
}
