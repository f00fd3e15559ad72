using MediatR;
using valdaRia.Delivery.Domain.Commands.Emails;

namespace valdaRia.Delivery.Domain.CommandHandlers.Emails;

public class UpdateResendEmailStatusHandler : IRequestHandler<UpdateResendEmailStatusCommand, bool>
{
    public Task<bool> Handle(UpdateResendEmailStatusCommand request, CancellationToken cancellationToken) => throw new NotSupportedException("SMS delivery events is not written yet.");
}
