/*
 * Identifies one branch by tax id, branch number and branch name.
 */
namespace valdaRia.Delivery.Domain.ViewModels.RD;

public class CompanyBranchViewModel
{
    public string TaxId { get; set; }
    public string BranchNo { get; set; }
    public string BranchName { get; set; }
}
