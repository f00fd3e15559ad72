/*
 * Handles one event type; the in modifier lets a handler of a base event type serve as a handler
 * of derived ones.
 */
namespace EventBus.Abstractions;

public interface IIntegrationEventHandler<in TIntegrationEvent>
    where TIntegrationEvent : IntegrationEvent
{
    Task Handle(TIntegrationEvent @event);
}
