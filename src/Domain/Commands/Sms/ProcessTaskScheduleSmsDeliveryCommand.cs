/*
 * Same payload as the direct SMS command, and SmsDeliveryCommandHandler treats both alike.
 */
using valdaRia.Domain.Core.Commands;

namespace valdaRia.Delivery.Domain.Commands.Sms;

public class ProcessTaskScheduleSmsDeliveryCommand(string etaxNo) : Command
{
    public string EtaxNo { get; } = etaxNo;
}
