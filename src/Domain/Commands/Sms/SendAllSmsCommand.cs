/*
 * Carries the EtaxNo whose finished documents SendAllSmsCommandHandler texts straight to buyers.
 */
using valdaRia.Domain.Core.Commands;

namespace valdaRia.Delivery.Domain.Commands.Sms;

public class SendAllSmsCommand(string etaxNo) : Command
{
    public string EtaxNo { get; } = etaxNo;
}
