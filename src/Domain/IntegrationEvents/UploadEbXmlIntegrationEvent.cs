/*
 * Names the job task and document for an EbXml upload, sent on as UploadEbXmlCommand.
 */
using EventBus.Abstractions;

namespace valdaRia.Delivery.Domain.IntegrationEvents;

public class UploadEbXmlIntegrationEvent(string etaxNo, string documentNo) : IntegrationEvent
{
    public string EtaxNo { get; } = etaxNo;
    public string DocumentNo { get; } = documentNo;
}
