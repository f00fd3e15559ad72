/*
 * File-manager operations over DocOne documents, most of which take a FileManagerDirectoryContent
 * request and the calling ISystemUser and return a FileManagerResponse, plus single-file lookups
 * and streamed downloads.
 */
using valdaRia.Delivery.Domain.Models.TOne;
using valdaRia.Delivery.Domain.ViewModels;
using valdaRia.Delivery.Domain.ViewModels.FileManagements;
using valdaRia.Domain.Core.Interfaces;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Delivery.Domain.Interfaces;

public interface IDocOneService
{
    Task<FileManagerResponse> Details(FileManagerDirectoryContent model, ISystemUser systemUser);

    Task<FileManagerResponse> Read(FileManagerDirectoryContent model, ISystemUser systemUser);

    Task<FileManagerResponse> Search(FileManagerDirectoryContent model, ISystemUser systemUser);

    /// <summary>
    /// Finds the DocOne file for one job task detail, naming it with pdfNameFormat within
    /// companyCode.
    /// </summary>
    Task<DocOneFile> GetDocOneFileAsync(JobTaskDetail taskDetail, string pdfNameFormat, string companyCode);

    Task<DocOneFileInfoResponse> GetDocOneFileInfoById(int docId, string customerCode);

    /// <summary>
    /// Streams the named items as a PushStreamResult and takes the requester's IP address; as a
    /// params array, datas may be empty.
    /// </summary>
    Task<PushStreamResult> Download(string path, string[] names, ISystemUser systemUser, string ipAddress, params FileManagerDirectoryContent[] datas);

    Task<FileManagerResponse> Copy(FileManagerDirectoryContent model, ISystemUser systemUser);

    Task<FileManagerResponse> Create(FileManagerDirectoryContent model, ISystemUser systemUser);

    Task<FileManagerResponse> Delete(FileManagerDirectoryContent model, ISystemUser systemUser);

    Task<FileManagerResponse> Move(FileManagerDirectoryContent model, ISystemUser systemUser);

    Task<FileManagerResponse> Rename(FileManagerDirectoryContent model, ISystemUser systemUser);

    Task<GetFileInfoListResponse> GetFileInfoList(GetFileInfoListModel model);

    Task<GetFileResponse> GetFile(GetFileModel model);

    /// <summary>
    /// Gets a file by customer key, using a subdomain and an account hash in place of ids.
    /// </summary>
    Task<GetFileResponse> GetFileByCustomerKey(string subDomain, string accountHash);

    Task<PushStreamResult> CloudFlareR2Download(string companyCode, FileManagerDirectoryContent data);
}
