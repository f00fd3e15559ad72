// Stand-in for the remote document API ("TOne"): DocOne file records, API keys, access logs, EDoc
// tasks and their details, SMS reports, resend requests, templates, SMS sender names, signing
// certificates and delivery reports. Every request must carry the X-Api-Key the records name.
using System.Globalization;

namespace StandIns;

public class ToneServer(ToneServer.Records records)
{
    public class Records
    {
        public string ApiKey { get; set; }
        public List<DocOneFile> Files { get; set; } = new();
        public List<ApiKeyRecord> ApiKeys { get; set; } = new();
        public List<SmsSender> SmsSenders { get; set; } = new();
        public List<Template> Templates { get; set; } = new();
        public List<Certificate> Certificates { get; set; } = new();
        public List<DeliveryReport> DeliveryReports { get; set; } = new();
    }

    public class DocOneFile
    {
        public int DocId { get; set; }
        public string FileName { get; set; }
        public string Id1 { get; set; }
        public string Id3 { get; set; }
        public DateTime DateCycle { get; set; }
        public DateTime DateCreated { get; set; }
        public string AbsolutePath { get; set; }
        public string CustomerCode { get; set; }
        public string ProductCode { get; set; }
        public string AccountName { get; set; }
    }

    public record ApiKeyRecord(string ApiKey, string CustomerCode);
    public record SmsSender(string CustomerCode, int SenderId, string SenderName);
    public record Certificate(int Id, string CustomerCode, string CustomerGroup, DateTime? DateValidFrom, DateTime? DateExpired);

    public class Template
    {
        public string CustomerCode { get; set; }
        public int TemplateId { get; set; }
        public string Type { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public string ReplyTo { get; set; }
    }

    public class DeliveryReport
    {
        public string JobOrderNo { get; set; }
        public string AccountNo { get; set; }
        public string DocumentNo { get; set; }
        public int StatusId { get; set; }
    }

    public class AccessLog
    {
        public int Id { get; set; }
        public int DocId { get; set; }
        public string Action { get; set; }
        public string IpAddress { get; set; }
        public DateTime DateAccess { get; set; }
    }

    public class EDocTask
    {
        public string JobOrderNo { get; set; }
        public string CustomerCode { get; set; }
        public string ProductCode { get; set; }
        public string EDocProductCode { get; set; }
        public string TemplateNo { get; set; }
        public DateTime Cycle { get; set; }
        public int TypeId { get; set; }
        public int TotalQty { get; set; }
    }

    public class EDocTaskDetail
    {
        public string JobOrderNo { get; set; }
        public string AccountNo { get; set; }
        public string AccountName { get; set; }
        public string DocumentNo { get; set; }
        public string FileName { get; set; }
        public string TelephoneNumber { get; set; }
        public string EmailAddress1 { get; set; }
        public string EmailAddress2 { get; set; }
        public bool IsCompleted { get; set; }
        public int EmailQty { get; set; }
        public int SendTypeId { get; set; }
        public int PrintDeliveryTypeId { get; set; }
        public int StatusId { get; set; }
    }

    public class SmsReport
    {
        public string JobOrderNo { get; set; }
        public string AccountNo { get; set; }
        public string DocumentNo { get; set; }
        public bool IsSentByAuto { get; set; }
        public string TelNo { get; set; }
        public DateTime DateSent { get; set; }
        public string SentBy { get; set; }
        public string TransactionId { get; set; }
        public int Credit { get; set; }
        public string Result { get; set; }
        public DateTime? DateResult { get; set; }
        public bool? IsSuccess { get; set; }
    }

    public class ResendRequest
    {
        public string AccountNo { get; set; }
        public string DocumentNo { get; set; }
        public string EmailAddress { get; set; }
        public string JobOrderNo { get; set; }
        public DateTime DateRequested { get; set; }
        public string RequestBy { get; set; }
        public string RequestByUsername { get; set; }
        public int MailServerId { get; set; }
    }

    public record FileFilter(string Search, string CompanyCode, string ProductCode, string DateCycle, string IssueDate, string Extension);
    public record FileNamesRequest(string CompanyCode, string ProductCode, DateTime FileCycle, List<string> FileNames);
    public record JobOrdersRequest(List<string> JobOrderNos);
    public record StatusRequest(string AccountNo, string DocumentNo, int StatusId);
    public record QuantityRequest(int IncrementalQty, string Type);
    public record ReplyToRequest(string CustomerCode, string ReplyEmail);

    public List<DocOneFile> Files => records.Files;
    public List<AccessLog> AccessLogs { get; } = new();
    public List<EDocTask> Tasks { get; } = new();
    public List<EDocTaskDetail> TaskDetails { get; } = new();
    public List<SmsReport> SmsReports { get; } = new();
    public List<ResendRequest> ResendRequests { get; } = new();
    public List<Certificate> Certificates => records.Certificates;
    private int jobOrderCount;

    public void Map(RouteGroupBuilder tone)
    {
        tone.AddEndpointFilter(async (context, next) =>
            context.HttpContext.Request.Headers["X-Api-Key"] == records.ApiKey ? await next(context) : Results.Unauthorized());

        // The file manager's folders show the DocOne cycle day, as the client's local variant reads
        // them (JobTask.DateCycle, DocOne_ReadV2 @dateCycle) and as its folder filter asks for
        // them: the "issue date" of these two calls is a record's DateCycle, not its Id1.
        tone.MapGet("DocOneFile/issue-date", (string companyCode, string productCode, string date) => Locked(() =>
            Results.Ok(FilesOf(companyCode, productCode).Select(it => it.DateCycle.Date).Where(it => InPeriod(it, date))
                .Distinct().OrderBy(it => it))));
        tone.MapGet("DocOneFile/info", (string companyCode, string productCode, string issueDate, string extension) => Locked(() =>
            Results.Ok(FilesOf(companyCode, productCode).Where(it => it.DateCycle.Date == ParseDate(issueDate) && HasExtension(it, extension)))));
        tone.MapGet("DocOneFile/name", (string name, string companyCode, string? issueDate) => Locked(() =>
            Results.Ok(FilesOf(companyCode, null).Where(it => string.Equals(it.FileName, name, StringComparison.OrdinalIgnoreCase)
                && (issueDate == null || IssueDate(it)?.Date == ParseDate(issueDate))))));
        tone.MapGet("DocOneFile/{id:int}", (int id, string companyCode) => Locked(() =>
            Found(FilesOf(companyCode, null).FirstOrDefault(it => it.DocId == id))));
        tone.MapPost("DocOneFile/info-v2", (FileNamesRequest request) => Locked(() =>
            Results.Ok(FilesOf(request.CompanyCode, request.ProductCode).Where(it => request.FileNames.Contains(it.FileName, StringComparer.OrdinalIgnoreCase)))));
        tone.MapPost("DocOneFile/filter", (FileFilter filter) => Locked(() =>
            Results.Ok(FilesOf(filter.CompanyCode, filter.ProductCode).Where(it =>
                (string.IsNullOrEmpty(filter.Search) || it.FileName.Contains(filter.Search.Trim('*'), StringComparison.OrdinalIgnoreCase))
                && InPeriod(it.DateCycle, filter.DateCycle)
                && (string.IsNullOrEmpty(filter.IssueDate) || IssueDate(it) is DateTime issued && InPeriod(issued, filter.IssueDate))
                && HasExtension(it, filter.Extension)))));
        tone.MapPost("DocOneFile/file", (DocOneFile file) => Locked(() => Results.Ok(new[] { new { docId = Insert(file) } })));
        tone.MapPost("StoreProceduce/DocOneRequestDocOneId", () => Locked(() => Results.Ok(new { docId = NextDocId() })));
        tone.MapPost("StoreProceduce/DocOneInsertFileValdaRiaAsync", (DocOneFile file) => Locked(() => Results.Ok(new { docId = Insert(file) })));

        tone.MapGet("DocOneApiKey/{apiKey}", (string apiKey) => Locked(() => Found(records.ApiKeys.FirstOrDefault(it => it.ApiKey == apiKey))));
        tone.MapGet("DocOneApiKey/customer/{customerCode}", (string customerCode) => Locked(() =>
            Found(records.ApiKeys.FirstOrDefault(it => it.CustomerCode == customerCode))));
        tone.MapPost("DocOneLog", (AccessLog log) => Locked(() =>
        {
            log.Id = AccessLogs.Count + 1;
            AccessLogs.Add(log);
            return Results.Ok(log);
        }));

        tone.MapGet("EDoc/generate-no", () => Locked(() => Results.Text($"JO{++jobOrderCount:D8}")));
        tone.MapPost("EDoc/resend-request", (ResendRequest request) => Locked(() =>
        {
            if (Detail(request.JobOrderNo, request.AccountNo, request.DocumentNo) == null)
            {
                return Results.NotFound();
            }
            ResendRequests.Add(request);
            return Results.Ok(request);
        }));

        tone.MapGet("EDocTask", (string customerCode, string productCode, string templateNo, DateTime cycle, int type) => Locked(() =>
            Found(Tasks.FirstOrDefault(it => it.CustomerCode == customerCode && it.ProductCode == productCode && it.TemplateNo == templateNo
                && it.Cycle.Date == cycle.Date && it.TypeId == type))));
        tone.MapGet("EDocTask/product-code", (string productCode, string templateNo, int type) => Results.Text($"{productCode}-{templateNo}-{type}"));
        tone.MapGet("EDocTask/{jobOrderNo}", (string jobOrderNo) => Locked(() => Found(Task(jobOrderNo))));
        tone.MapPost("EDocTask", (EDocTask task) => Locked(() =>
        {
            if (Task(task.JobOrderNo) != null)
            {
                return Results.Conflict();
            }
            Tasks.Add(task);
            return Results.Ok(task);
        }));
        tone.MapPut("EDocTask", (EDocTask task) => Locked(() =>
        {
            var index = Tasks.FindIndex(it => it.JobOrderNo == task.JobOrderNo);
            if (index < 0)
            {
                return Results.NotFound();
            }
            Tasks[index] = task;
            return Results.Ok(task);
        }));
        tone.MapPut("EDocTask/{jobOrderNo}/status", (string jobOrderNo, StatusRequest request) => Locked(() =>
        {
            var details = TaskDetails.Where(it => it.JobOrderNo == jobOrderNo && it.AccountNo == request.AccountNo
                && (request.DocumentNo == null || it.DocumentNo == request.DocumentNo)).ToList();
            details.ForEach(it => it.StatusId = request.StatusId);
            return Results.Text(details.Any() ? "true" : "false");
        }));
        tone.MapPut("EDocTask/{jobOrderNo}/total-qty", (string jobOrderNo, QuantityRequest request) => Locked(() =>
        {
            var task = Task(jobOrderNo);
            if (task != null)
            {
                task.TotalQty += request.IncrementalQty;
            }
            return Results.Text(task != null ? "true" : "false");
        }));
        tone.MapGet("EDocTask/{jobOrderNo}/match-type", (string jobOrderNo, int type) => Locked(() =>
            Results.Text(Task(jobOrderNo)?.TypeId == type ? "true" : "false")));
        tone.MapGet("EDocTask/{jobOrderNo}/detail", (string jobOrderNo, string accountNo, string documentNo) => Locked(() =>
            Found(Detail(jobOrderNo, accountNo, documentNo))));
        tone.MapGet("EDocTask/{jobOrderNo}/any-detail", (string jobOrderNo, string accountNo, string documentNo) => Locked(() =>
            Results.Text(TaskDetails.Any(it => it.JobOrderNo == jobOrderNo && (string.IsNullOrEmpty(accountNo) || it.AccountNo == accountNo)
                && (string.IsNullOrEmpty(documentNo) || it.DocumentNo == documentNo)) ? "true" : "false")));
        tone.MapPost("EDocTask/detail", (List<EDocTaskDetail> details) => Locked(() =>
        {
            if (details.Any(it => Task(it.JobOrderNo) == null))
            {
                return Results.BadRequest();
            }
            TaskDetails.AddRange(details);
            return Results.Ok(details);
        }));

        tone.MapPost("EDocSms/report", (SmsReport report) => Locked(() =>
        {
            SmsReports.Add(report);
            return Results.Ok(report);
        }));
        tone.MapPut("EDocSms/report", (SmsReport report) => Locked(() =>
        {
            var index = SmsReports.FindIndex(it => it.JobOrderNo == report.JobOrderNo && it.AccountNo == report.AccountNo
                && it.DocumentNo == report.DocumentNo && it.TelNo == report.TelNo && it.TransactionId == report.TransactionId);
            if (index < 0)
            {
                return Results.NotFound();
            }
            SmsReports[index] = report;
            return Results.Ok(report);
        }));
        tone.MapPost("EDocSms/report/incomplete", (JobOrdersRequest request) => Locked(() =>
            Results.Ok(SmsReports.Where(it => request.JobOrderNos.Contains(it.JobOrderNo) && it.IsSuccess == null))));
        tone.MapGet("EDocSms/sender-name", (string customerCode, int senderId) => Locked(() =>
            Found(records.SmsSenders.FirstOrDefault(it => it.CustomerCode == customerCode && it.SenderId == senderId))));

        tone.MapGet("Template/{type}", (string type, string customerCode, int templateId) => Locked(() =>
            Found(records.Templates.FirstOrDefault(it => it.CustomerCode == customerCode && it.TemplateId == templateId && it.Type == type))));
        tone.MapPut("Template/reply-to", (ReplyToRequest request) => Locked(() =>
        {
            var templates = records.Templates.Where(it => it.CustomerCode == request.CustomerCode).ToList();
            templates.ForEach(it => it.ReplyTo = request.ReplyEmail);
            return Results.Ok(templates);
        }));

        tone.MapGet("Docsign/certificate", () => Locked(() => Results.Ok(records.Certificates)));
        // A certificate's status is 4 (in use) until it expires, then 3 (expired).
        tone.MapPost("Docsign/certificate/status", (CertificateStatusRequest filter) => Locked(() =>
            Results.Ok(records.Certificates.Where(it => (filter.CompanyCodes == null || filter.CompanyCodes.Contains(it.CustomerCode))
                && (filter.Statuses == null || filter.Statuses.Contains(it.DateExpired > DateTime.Now ? 4 : 3))))));
        tone.MapGet("Docsign/certificate/company/{companyCode}", (string companyCode) => Locked(() =>
            Latest(records.Certificates.Where(it => it.CustomerGroup == companyCode))));
        tone.MapGet("Docsign/certificate/customer/{customerCode}", (string customerCode) => Locked(() =>
            Latest(records.Certificates.Where(it => it.CustomerCode == customerCode))));
        tone.MapPost("Docsign/certificate/filter", (CompanyCodesRequest filter) => Locked(() =>
            Results.Ok(new { data = records.Certificates.Where(it => filter.CompanyCodes.Contains(it.CustomerCode)) })));

        tone.MapPost("EDocDeliveryReport/fix-status", (JobOrdersRequest request) => Locked(() =>
        {
            var reports = records.DeliveryReports.Where(it => request.JobOrderNos.Contains(it.JobOrderNo) && it.StatusId < 9999).ToList();
            reports.ForEach(it => it.StatusId = 9999);
            return Results.Ok(reports);
        }));
    }

    public record CompanyCodesRequest(List<string> CompanyCodes);
    public record CertificateStatusRequest(List<string> CompanyCodes, List<int> Statuses);

    private IResult Locked(Func<IResult> handle)
    {
        lock (this)
        {
            return handle();
        }
    }

    private static IResult Found(object value) => value == null ? Results.NotFound() : Results.Ok(value);

    private static IResult Latest(IEnumerable<Certificate> certificates)
    {
        var certificate = certificates.OrderByDescending(it => it.DateValidFrom).FirstOrDefault();
        return certificate == null ? Results.Text(string.Empty) : Results.Ok(certificate);
    }

    private IEnumerable<DocOneFile> FilesOf(string companyCode, string productCode) =>
        records.Files.Where(it => it.CustomerCode == companyCode && (string.IsNullOrEmpty(productCode) || it.ProductCode == productCode));

    private EDocTask Task(string jobOrderNo) => Tasks.FirstOrDefault(it => it.JobOrderNo == jobOrderNo);

    private EDocTaskDetail Detail(string jobOrderNo, string accountNo, string documentNo) =>
        TaskDetails.FirstOrDefault(it => it.JobOrderNo == jobOrderNo && it.AccountNo == accountNo && it.DocumentNo == documentNo);

    private int NextDocId() => records.Files.Select(it => it.DocId).DefaultIfEmpty(0).Max() + 1;

    private int Insert(DocOneFile file)
    {
        file.DocId = NextDocId();
        records.Files.Add(file);
        return file.DocId;
    }

    private static DateTime? ParseDate(string value) =>
        DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date) ? date.Date : null;

    private static DateTime? IssueDate(DocOneFile file) => ParseDate(file.Id1);

    private static bool HasExtension(DocOneFile file, string extension) =>
        string.IsNullOrEmpty(extension) || Path.GetExtension(file.FileName).TrimStart('.').Equals(extension.TrimStart('.'), StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// A period is "yyyy", "yyyy-MM" or "yyyy-MM-dd"; none matches every date.
    /// </summary>
    private static bool InPeriod(DateTime value, string period)
    {
        var parts = string.IsNullOrEmpty(period) ? Array.Empty<string>() : period.Split('-');
        return parts.Length switch
        {
            0 => true,
            1 => value.Year == int.Parse(parts[0]),
            2 => value.Year == int.Parse(parts[0]) && value.Month == int.Parse(parts[1]),
            _ => value.Date == ParseDate(period)
        };
    }
}
