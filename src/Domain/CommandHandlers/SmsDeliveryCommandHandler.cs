using MediatR;
using valdaRia.Delivery.Domain.Commands.Sms;
using valdaRia.Delivery.Domain.Models.Constants;

namespace valdaRia.Delivery.Domain.CommandHandlers;

/// <summary>
/// Hands the job task's documents to its SMS EDoc task, once the product's SMS template and sender
/// name and the document's DocOne file are found, and texts each one to its buyer; answers whether
/// all were sent. A document left out is added and texted by a later run once its file is there.
/// </summary>
public class SmsDeliveryCommandHandler :
    IRequestHandler<ProcessTaskSmsDeliveryCommand, bool>,
    IRequestHandler<ProcessTaskScheduleSmsDeliveryCommand, bool>
{
    private readonly EDocDelivery eDocDelivery;
    private readonly DocumentSms documentSms;

    public SmsDeliveryCommandHandler(EDocDelivery eDocDelivery, DocumentSms documentSms)
    {
        this.eDocDelivery = eDocDelivery;
        this.documentSms = documentSms;
    }

    public Task<bool> Handle(ProcessTaskSmsDeliveryCommand request, CancellationToken cancellationToken) => DeliverAsync(request.EtaxNo);

    public Task<bool> Handle(ProcessTaskScheduleSmsDeliveryCommand request, CancellationToken cancellationToken) => DeliverAsync(request.EtaxNo);

    private async Task<bool> DeliverAsync(string etaxNo)
    {
        var delivery = await eDocDelivery.DeliverThroughEDocTaskAsync(etaxNo, DeliveryType.Sms, documentSms.CanSendAsync);
        if (delivery == null)
        {
            return false;
        }

        var allSent = true;
        foreach (var taskDetail in delivery.TaskDetails)
        {
            allSent &= await documentSms.SendAsync(delivery.JobOrderNo, taskDetail, delivery.Company, delivery.Product);
        }
        return allSent;
    }
}
