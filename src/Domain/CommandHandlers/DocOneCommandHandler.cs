using MediatR;
using valdaRia.Delivery.Domain.Commands.DocOne;

namespace valdaRia.Delivery.Domain.CommandHandlers;

public class DocOneCommandHandler :
    IRequestHandler<DocOneAccessLogDownloadCommand, bool>,
    IRequestHandler<DocOneAccessLogGetFileInfoListCommand, bool>,
    IRequestHandler<DocOneAccessLogGetPdfFileCommand, bool>,
    IRequestHandler<ProcessTaskDocOneCommand, bool>
{
    public Task<bool> Handle(DocOneAccessLogDownloadCommand request, CancellationToken cancellationToken) => throw new NotSupportedException("DocOne processing is not written yet.");

    public Task<bool> Handle(DocOneAccessLogGetFileInfoListCommand request, CancellationToken cancellationToken) => throw new NotSupportedException("DocOne processing is not written yet.");

    public Task<bool> Handle(DocOneAccessLogGetPdfFileCommand request, CancellationToken cancellationToken) => throw new NotSupportedException("DocOne processing is not written yet.");

    public Task<bool> Handle(ProcessTaskDocOneCommand request, CancellationToken cancellationToken) => throw new NotSupportedException("DocOne processing is not written yet.");
}
