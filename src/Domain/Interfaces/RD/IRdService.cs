/*
 * Searches company branches by free text, wrapped in a ServiceResponseViewModel.
 */
using valdaRia.Delivery.Domain.ViewModels.RD;
using valdaRia.Domain.Core.Interfaces;

namespace valdaRia.Delivery.Domain.Interfaces.RD;

public interface IRdService
{
    Task<ServiceResponseViewModel<CompanyBranchViewModel>> SearchCompanyBranch(string text);
}
