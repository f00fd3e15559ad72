/*
 * Carries what is needed to copy one document's PDF into a job order's EDoc folder. DocumentFile
 * is the source path and PdfName the target file name; the other values identify the job order,
 * account, document and task detail.
 */
using EventBus.Abstractions;

namespace valdaRia.Delivery.Domain.IntegrationEvents;

public class CopyFileForEDocIntegrationEvent(string jobOrderNo, string accountNo, string documentNo, string eTaxNo, string jobTaskDetailDocNo, string documentFile, string pdfName) : IntegrationEvent
{
    public string JobOrderNo { get; } = jobOrderNo;
    public string AccountNo { get; } = accountNo;
    public string DocumentNo { get; } = documentNo;
    public string EtaxNo { get; } = eTaxNo;
    public string JobTaskDetailDocNo { get; } = jobTaskDetailDocNo;
    public string DocumentFile { get; } = documentFile;
    public string PdfName { get; } = pdfName;
}
