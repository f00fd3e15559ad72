/*
 * Carries an access type, the requester's IP address and the list of document ids involved, for
 * logging a PDF file request.
 */
using EventBus.Abstractions;

namespace valdaRia.Delivery.Domain.IntegrationEvents;

public class DocOneAccessLogGetPdfFileIntegrationEvent(string accessType, string ipAddress, List<int> docIds) : IntegrationEvent
{
    public string AccessType { get; } = accessType;
    public string IpAddress { get; } = ipAddress;
    public List<int> DocIds { get; } = docIds;
}
