using MediatR;
using valdaRia.Delivery.Domain.Commands.EbXmls;

namespace valdaRia.Delivery.Domain.CommandHandlers;

public class EbXmlCommandHandler :
    IRequestHandler<ProcessTaskTransferRdCommand, bool>,
    IRequestHandler<ProcessTaskTransferRdScheduleCommand, bool>,
    IRequestHandler<UploadEbXmlCommand, bool>,
    IRequestHandler<ProcessTaskTransferRdCustomCommand, bool>
{
    public Task<bool> Handle(ProcessTaskTransferRdCommand request, CancellationToken cancellationToken) => throw new NotSupportedException("Tax-authority transfer is not written yet.");

    public Task<bool> Handle(ProcessTaskTransferRdScheduleCommand request, CancellationToken cancellationToken) => throw new NotSupportedException("Tax-authority transfer is not written yet.");

    public Task<bool> Handle(UploadEbXmlCommand request, CancellationToken cancellationToken) => throw new NotSupportedException("Tax-authority transfer is not written yet.");

    public Task<bool> Handle(ProcessTaskTransferRdCustomCommand request, CancellationToken cancellationToken) => throw new NotSupportedException("Tax-authority transfer is not written yet.");
}
