/*
 * Read-only request for one document's resend, turned by ReDeliveryCommandHandler into an
 * IEDocService.RequestResend call.
 */
using valdaRia.Domain.Core.Commands;

namespace valdaRia.Delivery.Domain.Commands.Delivery;

public class ProcessDeliveryResendRequestCommand(string etaxNo, string documentNo, string emailAddress) : Command
{
    public string EtaxNo { get; } = etaxNo;
    public string DocumentNo { get; } = documentNo;
    public string EmailAddress { get; } = emailAddress;
}
