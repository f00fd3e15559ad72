/*
 * Reads and writes the e-tax store. It looks up DocOne files by company, product, issue date, name
 * or id; handles EDoc tasks, task details, resend requests and SMS reports; handles DocSign
 * certificates; and reads API keys, SMS senders and templates. The EDoc task lookup uses the same
 * customer, product, template, cycle and DeliveryType key as IEDocService. Most insert methods
 * return the stored entity, while the DocOne file insert returns a list of result rows.
 */
using valdaRia.Core.Domain.ViewModels.ValdaRiaTone;
using valdaRia.Delivery.Domain.Models.Constants;
using valdaRia.Delivery.Domain.Models.DocSign;
using valdaRia.Delivery.Domain.Models.TOne;
using valdaRia.Domain.Core.Enums;

namespace valdaRia.Delivery.Domain.Interfaces;

public interface IETaxGoToneService
{
    /// <summary>
    /// date defaults to null and the feature filter to EnabledFeatures.None, so both may be left
    /// out.
    /// </summary>
    Task<List<DateTime>> GetDocOneFileIssueDate(string companyCode, string productCode, string date = null, EnabledFeatures enabledFeatures = EnabledFeatures.None);

    Task<List<DocOneFile>> GetFileInfo(string companyCode, string productCode, string issueDate, string extension, EnabledFeatures enabledFeatures = EnabledFeatures.None);

    Task<List<DocOneFile>> GetFileInfoByName(string companyCode, string name, string issueDate = null);

    Task<DocOneFile> GetFileInfoById(int id, string companyCode);

    Task<List<DocOneFile>> DocFileFilter(SearchDocFileDto searchDocFileDto);

    Task<DocOneApisKey> GetApiKey(string apiKey);

    Task<EDocResendRequest> InsertEDocResendRequest(EDocResendRequest resendRequest);

    Task<EDocSmsreport> InsertSmsReport(EDocSmsreport smsreport);

    Task<EDocSmsreport> UpdateSmsReport(EDocSmsreport smsreports);

    /// <summary>
    /// Fetches the SMS reports still counted as incomplete for the listed job orders.
    /// </summary>
    Task<List<EDocSmsreport>> GetSmsReportIncomplete(List<string> jobOrderNos);

    Task<EDocTask> GetTaskByCustomerProductCycle(string customerCode, string productCode, string templateNo, DateTime cycle, DeliveryType type);

    Task<bool> DocTaskMatchType(string jobOrderNo, DeliveryType type);

    Task<EDocTaskDetail> DocTaskDetail(string jobOrderNo, string accountNo, string documentNo);

    Task<Certificate> DocsignCertificatesByCustomerCodeAsync(string customerCode);

    Task<List<Certificate>> DocsignCertificatesByStatusAsync(CertificateFilterStatus filterStatus);

    Task<DataGridDto<List<Certificate>>> DocsignCertificateFilterAsync(CertificateFilterDto filter);

    Task<List<DocOne_InsertFile_valdaRiaResult>> InsertDocOneFile(DocOneFile docOneFile);

    Task<DocOneAccessLog> InsertDocOneLog(DocOneAccessLog log);

    /// <summary>
    /// Produces a new job order number for an EDoc task.
    /// </summary>
    Task<string> EDocGenerateJobOrderNo();

    Task<bool> UpdateStatusTaskByAccountNoAsync(string jobOrderNo, UpdateTaskByAccountNoDto taskAccount);

    Task<bool> UpdateTotalQtyTaskAsync(string jobOrderNo, UpdateTotalQtyTaskDto totalQtyTaskDto);

    Task<EDocTask> InsertEDocTask(EDocTask task);

    Task<string> GenerateProductCode(string productCode, string templateNo, DeliveryType type);

    /// <summary>
    /// accountNo and documentNo are optional, so the check can be made at job-order level alone.
    /// </summary>
    Task<bool> DocTaskAnyDetail(string jobOrderNo, string accountNo = null, string documentNo = null);

    Task<List<EDocTaskDetail>> InsertTaskDetail(List<EDocTaskDetail> taskDetails);

    Task<SmsSender> GetSmsSenderName(string customerCode, int senderId);

    Task<Template> GetTemplateSms(string customerCode, int templateId);

}
