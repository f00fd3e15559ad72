namespace valdaRia.Domain.Core.Models;

public class CompanyProfile
{
    public string CompanyCode { get; set; }
}
