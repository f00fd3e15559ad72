/*
 * Subscription item that records only whether it is active or not.
 */
namespace valdaRia.Core.Domain.ViewModels;

public class SubscriptionItem
{
    public bool IsActive { get; set; }
}
