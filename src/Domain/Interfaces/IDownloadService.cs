/*
 * Streams documents for download, either by document id and type or by a date-time filter, with
 * the requesting user and IP address passed along.
 */
using valdaRia.Delivery.Domain.ViewModels;
using valdaRia.Delivery.Domain.ViewModels.FileManagements;
using valdaRia.Domain.Core.Interfaces;

namespace valdaRia.Delivery.Domain.Interfaces;

public interface IDownloadService
{
    Task<PushStreamResult> DownloadByDocumentId(string documentId, string documentType, ISystemUser systemUser, string ipAddress);

    Task<PushStreamResult> DownloadFilterByDateTime(DownloadByDateTimeModel data, ISystemUser systemUser, string ipAddress);
}
