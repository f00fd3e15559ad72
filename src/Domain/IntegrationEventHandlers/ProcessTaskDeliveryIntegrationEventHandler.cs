/*
 * Bridges delivery-related integration events from the event bus to mediator commands. Each Handle
 * builds the matching command from the event's fields and returns the task of bus.SendCommand, so
 * the class keeps no state beyond the mediator and does no work of its own. Most events carry only
 * an EtaxNo. The resend request also passes DocumentNo and EmailAddress, and the custom RD
 * transfer passes DocumentNos. Any exception from sending a command comes back through the
 * returned task to whoever dispatched the event.
 */
using EventBus.Abstractions;
using valdaRia.Delivery.Domain.Commands.Delivery;
using valdaRia.Delivery.Domain.Commands.DocOne;
using valdaRia.Delivery.Domain.Commands.EbXmls;
using valdaRia.Delivery.Domain.Commands.Emails;
using valdaRia.Delivery.Domain.Commands.Prints;
using valdaRia.Delivery.Domain.Commands.Sms;
using valdaRia.Delivery.Domain.Events;
using valdaRia.Delivery.Domain.IntegrationEvents;
using valdaRia.Domain.Core.Bus;

namespace valdaRia.Delivery.Domain.IntegrationEventHandlers;

/// <summary>
/// Passes each job task event on as the command of the same name.
/// </summary>
public class ProcessTaskDeliveryIntegrationEventHandler :
    IIntegrationEventHandler<ProcessTaskDocOneIntegrationEvent>,
    IIntegrationEventHandler<ProcessTaskEmailDeliveryIntegrationEvent>,
    IIntegrationEventHandler<ProcessTaskPrintDeliveryIntegrationEvent>,
    IIntegrationEventHandler<ProcessTaskScheduleEmailDeliveryIntegrationEvent>,
    IIntegrationEventHandler<ProcessTaskScheduleSmsDeliveryIntegrationEvent>,
    IIntegrationEventHandler<ProcessTaskSmsDeliveryIntegrationEvent>,
    IIntegrationEventHandler<ProcessTaskTransferRdIntegrationEvent>,
    IIntegrationEventHandler<ProcessTaskTransferRdScheduleIntegrationEvent>,
    IIntegrationEventHandler<ResendRequestIntegrationEvent>,
    IIntegrationEventHandler<ProcessTaskTransferRdCustomEvent>,
    IIntegrationEventHandler<ProcessTaskRetryEmailDeliveryEvent>
{
    private readonly IMediatorHandler bus;

    public ProcessTaskDeliveryIntegrationEventHandler(IMediatorHandler bus)
    {
        this.bus = bus;
    }

    /// <summary>
    /// Each one-line handler maps one event type to one command type. A new event type needs both a
    /// Handle overload and its IIntegrationEventHandler&lt;T&gt; in the class list, since the
    /// overload alone does not implement the interface.
    /// </summary>
    public Task Handle(ProcessTaskDocOneIntegrationEvent @event) => bus.SendCommand(new ProcessTaskDocOneCommand(@event.EtaxNo));

    public Task Handle(ProcessTaskEmailDeliveryIntegrationEvent @event) => bus.SendCommand(new ProcessTaskEmailDeliveryCommand(@event.EtaxNo));

    public Task Handle(ProcessTaskPrintDeliveryIntegrationEvent @event) => bus.SendCommand(new ProcessTaskPrintDeliveryCommand(@event.EtaxNo));

    public Task Handle(ProcessTaskScheduleEmailDeliveryIntegrationEvent @event) => bus.SendCommand(new ProcessTaskScheduleEmailDeliveryCommand(@event.EtaxNo));

    public Task Handle(ProcessTaskScheduleSmsDeliveryIntegrationEvent @event) => bus.SendCommand(new ProcessTaskScheduleSmsDeliveryCommand(@event.EtaxNo));

    public Task Handle(ProcessTaskSmsDeliveryIntegrationEvent @event) => bus.SendCommand(new ProcessTaskSmsDeliveryCommand(@event.EtaxNo));

    public Task Handle(ProcessTaskTransferRdIntegrationEvent @event) => bus.SendCommand(new ProcessTaskTransferRdCommand(@event.EtaxNo));

    public Task Handle(ProcessTaskTransferRdScheduleIntegrationEvent @event) => bus.SendCommand(new ProcessTaskTransferRdScheduleCommand(@event.EtaxNo));

    /// <summary>
    /// Unlike the handlers above, this one keeps the document and the e-mail address, so the
    /// command receives which document to resend and to which address.
    /// </summary>
    public Task Handle(ResendRequestIntegrationEvent @event) => bus.SendCommand(new ProcessDeliveryResendRequestCommand(@event.EtaxNo, @event.DocumentNo, @event.EmailAddress));

    /// <summary>
    /// Passes the event's DocumentNos straight into the command together with the EtaxNo.
    /// </summary>
    public Task Handle(ProcessTaskTransferRdCustomEvent @event) => bus.SendCommand(new ProcessTaskTransferRdCustomCommand(@event.EtaxNo, @event.DocumentNos));

    public Task Handle(ProcessTaskRetryEmailDeliveryEvent @event) => bus.SendCommand(new ProcessTaskRetryEmailDeliveryCommamd(@event.EtaxNo));
}
