/*
 * Holds the name of a subscription's current plan as text.
 */
namespace valdaRia.Core.Domain.ViewModels;

public class CurrentSubscriptionModel
{
    public string PlanName { get; set; }
}
