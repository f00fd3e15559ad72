using MediatR;
using valdaRia.Delivery.Domain.Commands.Emails;

namespace valdaRia.Delivery.Domain.CommandHandlers.Emails;

public class SendAllEmailHandler : IRequestHandler<SendAllEmailCommand, bool>
{
    public Task<bool> Handle(SendAllEmailCommand request, CancellationToken cancellationToken) => throw new NotSupportedException("SMS delivery events is not written yet.");
}
