/*
 * Same payload as the direct e-mail command, and it takes the same DeliverAsync path.
 */
using valdaRia.Domain.Core.Commands;

namespace valdaRia.Delivery.Domain.Commands.Emails;

public class ProcessTaskScheduleEmailDeliveryCommand(string etaxNo) : Command
{
    public string EtaxNo { get; } = etaxNo;
}
