using System.Collections.Concurrent;
using EventBus.Abstractions;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace EventBus;

/// <summary>
/// Carries events within this process. SubscribeAsync records which handler serves an event in
/// which group; PublishAsync runs every handler subscribed for the event's type, each in a new DI
/// scope, one after the other. A handler's exception is logged and does not reach the publisher.
/// An event with no subscription is dropped.
/// </summary>
public class InProcessEventBus : IEventBus
{
    private readonly IServiceScopeFactory scopeFactory;
    private readonly ILogger<InProcessEventBus> logger;
    private readonly ConcurrentDictionary<Type, List<(Type HandlerType, string GroupName)>> subscriptions = new();

    public InProcessEventBus(IServiceScopeFactory scopeFactory, ILogger<InProcessEventBus> logger)
    {
        this.scopeFactory = scopeFactory;
        this.logger = logger;
    }

    public Task SubscribeAsync<T, TH>(string groupName)
        where T : IntegrationEvent
        where TH : IIntegrationEventHandler<T>
    {
        var handlers = subscriptions.GetOrAdd(typeof(T), _ => new List<(Type, string)>());
        lock (handlers)
        {
            if (!handlers.Contains((typeof(TH), groupName)))
            {
                handlers.Add((typeof(TH), groupName));
                logger.LogInformation("Subscribed {Event} in group {Group}", typeof(T).Name, groupName);
            }
        }

        return Task.CompletedTask;
    }

    public async Task PublishAsync(IntegrationEvent @event)
    {
        if (!subscriptions.TryGetValue(@event.GetType(), out var handlers))
        {
            logger.LogWarning("No subscription for {Event}; it is dropped", @event.GetType().Name);
            return;
        }

        List<(Type HandlerType, string GroupName)> subscribed;
        lock (handlers)
        {
            subscribed = handlers.ToList();
        }

        foreach (var (handlerType, groupName) in subscribed)
        {
            try
            {
                using var scope = scopeFactory.CreateScope();
                var handler = scope.ServiceProvider.GetRequiredService(handlerType);
                await (Task)handlerType.GetMethod("Handle")!.Invoke(handler, new object[] { @event })!;
            }
            catch (Exception ex)
            {
                logger.LogError(ex.InnerException ?? ex, "{Handler} of group {Group} failed on {Event}", handlerType.Name, groupName, @event.GetType().Name);
            }
        }
    }
}
