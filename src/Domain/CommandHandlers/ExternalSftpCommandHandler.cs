using MediatR;
using valdaRia.Delivery.Domain.Commands.ExternalSftp;

namespace valdaRia.Delivery.Domain.CommandHandlers;

public class ExternalSftpCommandHandler : IRequestHandler<UploadExternalSftpCommand, bool>
{
    public Task<bool> Handle(UploadExternalSftpCommand request, CancellationToken cancellationToken) => throw new NotSupportedException("External SFTP upload is not written yet.");
}
