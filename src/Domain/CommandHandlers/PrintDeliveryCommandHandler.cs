using MediatR;
using valdaRia.Delivery.Domain.Commands.Prints;

namespace valdaRia.Delivery.Domain.CommandHandlers;

public class PrintDeliveryCommandHandler : IRequestHandler<ProcessTaskPrintDeliveryCommand, bool>
{
    public Task<bool> Handle(ProcessTaskPrintDeliveryCommand request, CancellationToken cancellationToken) => throw new NotSupportedException("EDoc delivery is not written yet.");
}
