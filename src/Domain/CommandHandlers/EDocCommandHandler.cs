using MediatR;
using valdaRia.Delivery.Domain.Commands.EDocs;

namespace valdaRia.Delivery.Domain.CommandHandlers;

public class EDocCommandHandler :
    IRequestHandler<AddEDocTaskDetailCommand, bool>,
    IRequestHandler<CreateEDocTaskCommand, bool>,
    IRequestHandler<UpdateEDocTaskDetailStatusCommand, bool>,
    IRequestHandler<UpdateEDocTaskQtyCommand, bool>
{
    public Task<bool> Handle(AddEDocTaskDetailCommand request, CancellationToken cancellationToken) => throw new NotSupportedException("EDoc tasks is not written yet.");

    public Task<bool> Handle(CreateEDocTaskCommand request, CancellationToken cancellationToken) => throw new NotSupportedException("EDoc tasks is not written yet.");

    public Task<bool> Handle(UpdateEDocTaskDetailStatusCommand request, CancellationToken cancellationToken) => throw new NotSupportedException("EDoc tasks is not written yet.");

    public Task<bool> Handle(UpdateEDocTaskQtyCommand request, CancellationToken cancellationToken) => throw new NotSupportedException("EDoc tasks is not written yet.");
}
