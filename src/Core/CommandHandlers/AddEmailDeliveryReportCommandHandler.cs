using MediatR;
using valdaRia.Core.Domain.Commands;

namespace valdaRia.Core.Domain.CommandHandlers;

public class AddEmailDeliveryReportCommandHandler : IRequestHandler<AddEmailDeliveryReportCommand, bool>
{
    public Task<bool> Handle(AddEmailDeliveryReportCommand request, CancellationToken cancellationToken) => throw new NotSupportedException("Resend a document is not written yet.");
}
