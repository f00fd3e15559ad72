/*
 * Manages EDoc tasks keyed by customer, product, template, cycle and DeliveryType. It creates or
 * fetches such a task, changes a job order's quantity, checks a job order's delivery type, records
 * resend requests, and gives document-type names, with an English variant.
 */
using valdaRia.Delivery.Domain.Models.Constants;
using valdaRia.Delivery.Domain.ViewModels;
using valdaRia.Domain.Core.Interfaces;

namespace valdaRia.Delivery.Domain.Interfaces;

public interface IEDocService
{
    Task<bool> CreateTaskByCustomerProductCycle(string customerCode, string productCode, string templateNo, DateTime cycle, DeliveryType type);

    Task<EDocTaskViewModel> GetTaskByCustomerProductCycle(string customerCode, string productCode, string templateNo, DateTime cycle, DeliveryType type);

    /// <summary>
    /// UpdateTaskQty takes an increment rather than a new total.
    /// </summary>
    Task<bool> UpdateTaskQty(string jobOrderNo, int incrementalQty, string type);

    Task<int> RequestResend(string eTaxNo, string documentNo, EDocResendRequestViewModel model, ISystemUser systemUser);

    string GetDocumentName(string documentType);

    string GetDocumentNameEN(string documentType);

    Task<bool> IsMatchTaskTypeId(string jobOrderNo, DeliveryType type);
}
