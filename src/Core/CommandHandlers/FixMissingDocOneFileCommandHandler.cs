using MediatR;
using valdaRia.Core.Domain.Commands;

namespace valdaRia.Core.Domain.CommandHandlers;

public class FixMissingDocOneFileCommandHandler : IRequestHandler<FixMissingDocOneFileCommand, bool>
{
    public Task<bool> Handle(FixMissingDocOneFileCommand request, CancellationToken cancellationToken) => throw new NotSupportedException("DocOne integrity check is not written yet.");
}
