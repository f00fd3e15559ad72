using MediatR;
using valdaRia.Delivery.Domain.Commands.Emails;

namespace valdaRia.Delivery.Domain.CommandHandlers.Emails;

public class EmailDeliveryCommandHandler :
    IRequestHandler<ProcessTaskEmailDeliveryCommand, bool>,
    IRequestHandler<ProcessTaskScheduleEmailDeliveryCommand, bool>,
    IRequestHandler<ProcessTaskRetryEmailDeliveryCommamd, bool>
{
    public Task<bool> Handle(ProcessTaskEmailDeliveryCommand request, CancellationToken cancellationToken) => throw new NotSupportedException("EDoc delivery is not written yet.");

    public Task<bool> Handle(ProcessTaskScheduleEmailDeliveryCommand request, CancellationToken cancellationToken) => throw new NotSupportedException("EDoc delivery is not written yet.");

    public Task<bool> Handle(ProcessTaskRetryEmailDeliveryCommamd request, CancellationToken cancellationToken) => throw new NotSupportedException("EDoc delivery is not written yet.");
}
