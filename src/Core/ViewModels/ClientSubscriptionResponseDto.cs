namespace valdaRia.Core.Domain.ViewModels;

/// <summary>
/// Has SubscriptionSummary's fields, with TransactionBalance and IsActive at top level rather than
/// nested.
/// </summary>
public class ClientSubscriptionResponseDto
{
    public string PlanName { get; set; }
    public string CustomerCode { get; set; }
    /// <summary>
    /// Both dates are nullable and may be absent.
    /// </summary>
    public DateTime? DateLastBilling { get; set; }
    public DateTime? BillingCycleEndDate { get; set; }
    public int DayRemaining { get; set; }
    public string BillingType { get; set; }
    public int SubscriptionId { get; set; }
    public decimal TransactionBalance { get; set; }
    public bool IsActive { get; set; }
}
