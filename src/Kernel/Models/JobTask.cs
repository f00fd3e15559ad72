namespace valdaRia.Domain.Core.Models;

/// <summary>
/// One job task row keyed by EtaxNo, with company, product, status and a nullable cycle date.
/// </summary>
public class JobTask
{
    public string EtaxNo { get; set; }
    public string JobOrderNo { get; set; }
    public string CompanyCode { get; set; }
    public string ProductCode { get; set; }
    public int StatusId { get; set; }
    public DateTime? DateCycle { get; set; }
}
