/*
 * Reads client subscription data: the current subscription or the customer subscription for one
 * client id, or the subscriptions of every customer. Each call takes an optional cancellation
 * token.
 */
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Domain.Core.Interfaces;

namespace valdaRia.Delivery.Domain.Interfaces;

public interface IClientPortalService
{
    Task<ServiceResponseViewModel<CurrentSubscriptionModel>> GetCurrentSubscriptionInternalAsync(int clientId, CancellationToken cancellationToken = default);

    Task<CustomerSubscriptionModel> GetCustomerSubscriptionAsync(int clientId, CancellationToken cancellationToken = default);

    Task<List<ClientSubscriptionResponseDto>> GetAllCustomerSubscriptionsAsync(CancellationToken cancellationToken = default);
}
