/*
 * Wraps the request's e-mail address in an EDocResendRequestViewModel and calls
 * IEDocService.RequestResend for the one document with the current system user.
 */
using MediatR;
using valdaRia.Delivery.Domain.Commands.Delivery;
using valdaRia.Delivery.Domain.Interfaces;
using valdaRia.Delivery.Domain.ViewModels;
using valdaRia.Domain.Core.Interfaces;

namespace valdaRia.Delivery.Domain.CommandHandlers;

public class ReDeliveryCommandHandler : IRequestHandler<ProcessDeliveryResendRequestCommand, bool>
{
    private readonly IEDocService eDocService;
    private readonly ISystemUser systemUser;

    public ReDeliveryCommandHandler(IEDocService eDocService, ISystemUser systemUser)
    {
        this.eDocService = eDocService;
        this.systemUser = systemUser;
    }

    public async Task<bool> Handle(ProcessDeliveryResendRequestCommand request, CancellationToken cancellationToken)
    {
        // Only a result of exactly 1 answers true, so 0 or 2 both answer false.
        return await eDocService.RequestResend(request.EtaxNo, request.DocumentNo, new EDocResendRequestViewModel { EmailAddress = request.EmailAddress }, systemUser) == 1;
    }
}
