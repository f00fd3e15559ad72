/*
 * Records a timeline entry for a job task's document. Each ProcessTaskTimelineHistoryEvent becomes
 * one TimelineHistory row holding the event's EtaxNo, DocumentNo and Description, which is then
 * saved.
 */
using EventBus.Abstractions;
using valdaRia.Delivery.Domain.Events;
using valdaRia.Domain.Core.Models;
using ZonedDateTime;

namespace valdaRia.Delivery.Domain.IntegrationEventHandlers;

public class ProcessTaskTimelineHistoryEventHandler : IIntegrationEventHandler<ProcessTaskTimelineHistoryEvent>
{
    private readonly ValdaRiaDbContext valdaRiaDbContext;

    public ProcessTaskTimelineHistoryEventHandler(ValdaRiaDbContext valdaRiaDbContext)
    {
        this.valdaRiaDbContext = valdaRiaDbContext;
    }

    public async Task Handle(ProcessTaskTimelineHistoryEvent @event)
    {
        // DateCreated is taken from ZonedDateTimeHelper.Now when the handler runs, not when the
        // event was raised.
        valdaRiaDbContext.TimelineHistories.Add(new TimelineHistory
        {
            EtaxNo = @event.EtaxNo,
            DocumentNo = @event.DocumentNo,
            Description = @event.Description,
            DateCreated = ZonedDateTimeHelper.Now
        });
        // Saves right away, so each event commits its own row; any other pending changes tracked
        // by the same context are saved with it.
        await valdaRiaDbContext.SaveChangesAsync();
    }
}
