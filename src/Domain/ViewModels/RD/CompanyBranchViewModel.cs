namespace valdaRia.Delivery.Domain.ViewModels.RD;

public class CompanyBranchViewModel
{
}
