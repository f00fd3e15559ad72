/*
 * Carries the EtaxNo that SmsDeliveryCommandHandler routes through the SMS EDoc task.
 */
using valdaRia.Domain.Core.Commands;

namespace valdaRia.Delivery.Domain.Commands.Sms;

public class ProcessTaskSmsDeliveryCommand(string etaxNo) : Command
{
    public string EtaxNo { get; } = etaxNo;
}
