/*
 * Read-only payload of access type, IP address and document ids, built by
 * DocOneAccessLogIntegrationEventHandler from the download event.
 */
using valdaRia.Domain.Core.Commands;

namespace valdaRia.Delivery.Domain.Commands.DocOne;

public class DocOneAccessLogDownloadCommand(string accessType, string ipAddress, List<int> docIds) : Command
{
    public string AccessType { get; } = accessType;
    public string IpAddress { get; } = ipAddress;
    public List<int> DocIds { get; } = docIds;
}
