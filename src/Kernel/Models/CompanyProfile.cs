/*
 * Links a main company GUID to a company code; together they form the key.
 */
namespace valdaRia.Domain.Core.Models;

public class CompanyProfile
{
    public Guid MainCompanyGuid { get; set; }
    public string CompanyCode { get; set; }
}
