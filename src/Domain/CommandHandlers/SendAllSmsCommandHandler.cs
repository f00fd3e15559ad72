using MediatR;
using valdaRia.Delivery.Domain.Commands.Sms;

namespace valdaRia.Delivery.Domain.CommandHandlers;

public class SendAllSmsCommandHandler : IRequestHandler<SendAllSmsCommand, bool>
{
    public Task<bool> Handle(SendAllSmsCommand request, CancellationToken cancellationToken) => throw new NotSupportedException("SMS delivery events is not written yet.");
}
