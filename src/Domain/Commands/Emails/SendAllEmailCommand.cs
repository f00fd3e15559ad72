/*
 * Carries the EtaxNo whose finished documents SendAllEmailHandler mails straight to buyers.
 */
using valdaRia.Domain.Core.Commands;

namespace valdaRia.Delivery.Domain.Commands.Emails;

public class SendAllEmailCommand(string etaxNo) : Command
{
    public string EtaxNo { get; } = etaxNo;
}
