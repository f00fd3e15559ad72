using MediatR;
using valdaRia.Delivery.Domain.Commands.Delivery;

namespace valdaRia.Delivery.Domain.CommandHandlers;

public class ReDeliveryCommandHandler : IRequestHandler<ProcessDeliveryResendRequestCommand, bool>
{
    public Task<bool> Handle(ProcessDeliveryResendRequestCommand request, CancellationToken cancellationToken) => throw new NotSupportedException("Resend a document is not written yet.");
}
