/*
 * Carries one customer code string and no other subscription data.
 */
namespace valdaRia.Core.Domain.ViewModels;

public class CustomerSubscriptionModel
{
    public string CustomerCode { get; set; }
}
