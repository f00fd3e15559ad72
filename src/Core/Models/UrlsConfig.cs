using System.Globalization;

namespace valdaRia.Core.Domain.Models;

/// <summary>
/// Base addresses of the outside HTTP APIs, each ending with '/'. ValdaRiaTOne is the document
/// API; its operations build the relative paths appended to it.
/// </summary>
public class UrlsConfig
{
    public string ValdaRiaTOne { get; set; }
    public string Welsatix { get; set; }
    public string WelsatixCrmPortal { get; set; }
    public string ClientPortal { get; set; }
    public string SolrabexCore { get; set; }
    public string Line { get; set; }

    /// <summary>
    /// Paths have no leading '/', so they join onto a base ending in '/' without replacing its
    /// path.
    /// </summary>
    public static class ValdaRiaToneOperations
    {
        public static string DocOneFileFilter => "DocOneFile/filter";

        /// <summary>
        /// Numeric values are inserted unescaped. Text and dates go through E and D.
        /// </summary>
        public static string DocOneFileIssueDate(string companyCode, string productCode, int enabledFeatures, string date) =>
            $"DocOneFile/issue-date?companyCode={E(companyCode)}&productCode={E(productCode)}&enabledFeatures={enabledFeatures}&date={E(date)}";

        public static string DocOneFileInfo(string companyCode, string productCode, string issueDate, string extension) =>
            $"DocOneFile/info?companyCode={E(companyCode)}&productCode={E(productCode)}&issueDate={E(issueDate)}&extension={E(extension)}";

        /// <summary>
        /// A null issueDate leaves the parameter out. An empty string still sends
        /// "&amp;issueDate=".
        /// </summary>
        public static string DocOneFileInfoByName(string name, string companyCode, string issueDate = null) =>
            $"DocOneFile/name?name={E(name)}&companyCode={E(companyCode)}" + (issueDate == null ? "" : $"&issueDate={E(issueDate)}");

        public static string DocOneFileInfoById(int id, string companyCode) =>
            $"DocOneFile/{id}?companyCode={E(companyCode)}";

        /// <summary>
        /// Names are joined by commas and escaped as one value, e.g. ["a.pdf","b.pdf"] gives
        /// fileNames=a.pdf%2Cb.pdf. A null list throws.
        /// </summary>
        public static string DocOneFileInfoV2(string companyCode, string productCode, DateTime fileCycle, List<string> fileNames) =>
            $"DocOneFile/info-v2?companyCode={E(companyCode)}&productCode={E(productCode)}&fileCycle={D(fileCycle)}&fileNames={E(string.Join(",", fileNames))}";

        /// <summary>
        /// The key is escaped as a path segment, so a '/' in it becomes %2F.
        /// </summary>
        public static string DocOneApiKey(string apiKey) => $"DocOneApiKey/{E(apiKey)}";

        public static string DocOneApiKeyByCustomerCode(string customerCode) => $"DocOneApiKey/customer/{E(customerCode)}";

        public static string EDocTaskGetByJobOrderNo(string jobOrderNo) => $"EDocTask/{E(jobOrderNo)}";

        public static string EDocTaskUpdateStatusByAccountNo(string jobOrderNo) => $"EDocTask/{E(jobOrderNo)}/status";

        public static string EDocTaskUpdateTotalQty(string jobOrderNo) => $"EDocTask/{E(jobOrderNo)}/total-qty";

        public static string EDocTaskGetByCustomerProductCycle(string customerCode, string productCode, string templateNo, DateTime cycle, int type) =>
            $"EDocTask?customerCode={E(customerCode)}&productCode={E(productCode)}&templateNo={E(templateNo)}&cycle={D(cycle)}&type={type}";

        public static string EDocTaskGenerateProductCode(string productCode, string templateNo, int type) =>
            $"EDocTask/product-code?productCode={E(productCode)}&templateNo={E(templateNo)}&type={type}";

        public static string EDocTaskMatchType(string jobOrderNo, int type) => $"EDocTask/{E(jobOrderNo)}/match-type?type={type}";

        public static string EDocTaskGetDetail(string jobOrderNo, string accountNo, string documentNo) =>
            $"EDocTask/{E(jobOrderNo)}/detail?accountNo={E(accountNo)}&documentNo={E(documentNo)}";

        public static string EDocTaskGetAnyDetail(string jobOrderNo, string accountNo, string documentNo) =>
            $"EDocTask/{E(jobOrderNo)}/any-detail?accountNo={E(accountNo)}&documentNo={E(documentNo)}";

        public static string SmsSenderName(string customerCode, int senderId) => $"EDocSms/sender-name?customerCode={E(customerCode)}&senderId={senderId}";

        public static string TemplateEmail(string customerCode, int templateId) => $"Template/email?customerCode={E(customerCode)}&templateId={templateId}";

        public static string TemplateSms(string customerCode, int templateId) => $"Template/sms?customerCode={E(customerCode)}&templateId={templateId}";

        public static string DocSignCertificateByCompanyCode(string companyCode) => $"Docsign/certificate/company/{E(companyCode)}";

        public static string DocSignCertificateByCustomerCode(string customerCode) => $"Docsign/certificate/customer/{E(customerCode)}";

        /// <summary>
        /// Null becomes an empty value, so the parameter is still sent, e.g. "companyCode=".
        /// </summary>
        private static string E(string value) => Uri.EscapeDataString(value ?? string.Empty);

        /// <summary>
        /// Date only, in invariant culture, so the thread culture never changes it. For example, 5
        /// March 2024 at 14:30 gives 2024-03-05.
        /// </summary>
        private static string D(DateTime value) => value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
    }
}
