using EventBus.Abstractions;
using Microsoft.Extensions.Options;
using valdaRia.Core.Domain.Models;
using valdaRia.Delivery.Domain.Commands.EDocs;
using valdaRia.Delivery.Domain.IntegrationEvents;
using valdaRia.Delivery.Domain.Models.Constants;
using valdaRia.Domain.Core.Bus;

namespace valdaRia.Delivery.Domain.IntegrationEventHandlers;

/// <summary>
/// Copies a document's file into its job order's folder under the EDoc path, where the document
/// API's delivery takes it from, and marks the EDoc task detail once the file is there.
/// </summary>
public class EDocIntegrationEventHandler :
    IIntegrationEventHandler<CopyFileForEDocIntegrationEvent>,
    IIntegrationEventHandler<FileForEDocCopiedIntegrationEvent>
{
    private readonly IOptions<AppSettings> appSettingsOptions;
    private readonly IEventBus eventBus;
    private readonly IMediatorHandler bus;

    public EDocIntegrationEventHandler(IOptions<AppSettings> appSettingsOptions, IEventBus eventBus, IMediatorHandler bus)
    {
        this.appSettingsOptions = appSettingsOptions;
        this.eventBus = eventBus;
        this.bus = bus;
    }

    public async Task Handle(CopyFileForEDocIntegrationEvent @event)
    {
        var folder = Directory.CreateDirectory(Path.Combine(appSettingsOptions.Value.EDocPath, @event.JobOrderNo)).FullName;
        File.Copy(@event.DocumentFile, Path.Combine(folder, @event.PdfName), true);
        await eventBus.PublishAsync(new FileForEDocCopiedIntegrationEvent(@event.JobOrderNo, @event.AccountNo, @event.DocumentNo));
    }

    public Task Handle(FileForEDocCopiedIntegrationEvent @event)
    {
        return bus.SendCommand(new UpdateEDocTaskDetailStatusCommand(@event.JobOrderNo, @event.AccountNo, @event.DocumentNo, EDocDetailStatus.FileCopied));
    }
}
