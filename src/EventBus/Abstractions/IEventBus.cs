namespace EventBus.Abstractions;

/// <summary>
/// Carries integration events to the handlers subscribed for them. A subscription names a consumer
/// group; events of different groups are consumed independently.
/// </summary>
public interface IEventBus
{
    Task PublishAsync(IntegrationEvent @event);

    Task SubscribeAsync<T, TH>(string groupName)
        where T : IntegrationEvent
        where TH : IIntegrationEventHandler<T>;
}
