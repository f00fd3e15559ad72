using MediatR;
using valdaRia.Core.Domain.Commands;

namespace valdaRia.Core.Domain.CommandHandlers;

public class UpdateSmsDeliveryReportCommandHandler : IRequestHandler<UpdateSmsDeliveryReportCommand, bool>
{
    public Task<bool> Handle(UpdateSmsDeliveryReportCommand request, CancellationToken cancellationToken) => throw new NotSupportedException("SMS sending and polling is not written yet.");
}
