/*
 * Subscription transaction that holds only its balance, kept as a decimal.
 */
namespace valdaRia.Core.Domain.ViewModels;

public class SubscriptionTransaction
{
    public decimal TransactionBalance { get; set; }
}
