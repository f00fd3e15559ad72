/*
 * Flat summary of one subscription: plan, customer, billing dates and type, remaining days and id,
 * plus its transaction and item. Both billing dates may be null; DayRemaining cannot be.
 */
namespace valdaRia.Core.Domain.ViewModels;

public class SubscriptionSummary
{
    public string PlanName { get; set; }
    public string CustomerCode { get; set; }
    public DateTime? DateLastBilling { get; set; }
    public DateTime? BillingCycleEndDate { get; set; }
    public int DayRemaining { get; set; }
    public string BillingType { get; set; }
    public int SubscriptionId { get; set; }
    public SubscriptionTransaction Transaction { get; set; }
    public SubscriptionItem SubscriptionItem { get; set; }
}
