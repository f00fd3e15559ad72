/*
 * Asks for one document of a job task to be resent to the given e-mail address; it becomes
 * ProcessDeliveryResendRequestCommand.
 */
using EventBus.Abstractions;

namespace valdaRia.Delivery.Domain.IntegrationEvents;

public class ResendRequestIntegrationEvent(string etaxNo, string documentNo, string emailAddress) : IntegrationEvent
{
    public string EtaxNo { get; } = etaxNo;
    public string DocumentNo { get; } = documentNo;
    public string EmailAddress { get; } = emailAddress;
}
