using MediatR;
using valdaRia.Delivery.Domain.Commands.Sms;

namespace valdaRia.Delivery.Domain.CommandHandlers;

public class SmsDeliveryCommandHandler :
    IRequestHandler<ProcessTaskSmsDeliveryCommand, bool>,
    IRequestHandler<ProcessTaskScheduleSmsDeliveryCommand, bool>
{
    public Task<bool> Handle(ProcessTaskSmsDeliveryCommand request, CancellationToken cancellationToken) => throw new NotSupportedException("SMS delivery events is not written yet.");

    public Task<bool> Handle(ProcessTaskScheduleSmsDeliveryCommand request, CancellationToken cancellationToken) => throw new NotSupportedException("SMS delivery events is not written yet.");
}
