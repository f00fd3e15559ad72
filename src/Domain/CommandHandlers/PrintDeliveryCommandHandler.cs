using MediatR;
using valdaRia.Delivery.Domain.Commands.Prints;
using valdaRia.Delivery.Domain.Models.Constants;

namespace valdaRia.Delivery.Domain.CommandHandlers;

/// <summary>
/// Hands the job task's documents whose PDF is found to its print EDoc task and copies each PDF
/// for it.
/// </summary>
public class PrintDeliveryCommandHandler : IRequestHandler<ProcessTaskPrintDeliveryCommand, bool>
{
    private readonly EDocDelivery eDocDelivery;

    public PrintDeliveryCommandHandler(EDocDelivery eDocDelivery)
    {
        this.eDocDelivery = eDocDelivery;
    }

    public async Task<bool> Handle(ProcessTaskPrintDeliveryCommand request, CancellationToken cancellationToken)
    {
        var delivery = await eDocDelivery.DeliverThroughEDocTaskAsync(request.EtaxNo, DeliveryType.Print, eDocDelivery.HasPdfAsync);
        if (delivery == null)
        {
            return false;
        }

        foreach (var taskDetail in delivery.TaskDetails)
        {
            await eDocDelivery.CopyPdfAsync(delivery, taskDetail);
        }
        return true;
    }
}
