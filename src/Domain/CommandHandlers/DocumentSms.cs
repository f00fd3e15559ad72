using System.Text.RegularExpressions;
using valdaRia.Core.Domain.Extensions;
using valdaRia.Core.Domain.Helpers;
using Microsoft.Extensions.Options;
using valdaRia.Core.Domain.Models;
using valdaRia.Delivery.Domain.Interfaces;
using valdaRia.Delivery.Domain.Models.Constants;
using valdaRia.Delivery.Domain.Models.TOne;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Delivery.Domain.CommandHandlers;

/// <summary>
/// Sends a document to its buyer's phone: the product's SMS template from the document API, with
/// {{Link}} a short link to the document's customer key and {{Property}} the document's values,
/// from the product's sender name; then records an SMS delivery report row to poll.
/// </summary>
public class DocumentSms
{
    private readonly IETaxGoToneService valdaRiaToneService;
    private readonly IDocOneService docOneService;
    private readonly IShortenUrlService shortenUrlService;
    private readonly ISmsService smsService;
    private readonly ValdaRiaDbContext valdaRiaDbContext;
    private readonly IOptions<AppSettings> appSettingsOptions;

    public DocumentSms(IETaxGoToneService valdaRiaToneService, IDocOneService docOneService, IShortenUrlService shortenUrlService, ISmsService smsService, ValdaRiaDbContext valdaRiaDbContext, IOptions<AppSettings> appSettingsOptions)
    {
        this.valdaRiaToneService = valdaRiaToneService;
        this.docOneService = docOneService;
        this.shortenUrlService = shortenUrlService;
        this.smsService = smsService;
        this.valdaRiaDbContext = valdaRiaDbContext;
        this.appSettingsOptions = appSettingsOptions;
    }

    /// <summary>
    /// Whether the product's SMS template and sender name and the document's DocOne file are found.
    /// </summary>
    public async Task<bool> CanSendAsync(JobTaskDetail taskDetail, Company company, Product product)
    {
        return await valdaRiaToneService.GetTemplateSms(company.CompanyCode, product.SmsTemplateId ?? 0) != null
            && await valdaRiaToneService.GetSmsSenderName(company.CompanyCode, product.SmsSenderId ?? 0) != null
            && await GetDocOneFileAsync(taskDetail, company, product) != null;
    }

    /// <summary>
    /// The customer key is the company code, the issue date as yyMMdd and the DocOne id, encrypted
    /// with the company's hash key. False when the template, the sender name, the document's
    /// DocOne file or its short link is not found, the message is not sent, or the SMS report
    /// cannot be stored. A message not sent is stored finished with its failure text.
    /// </summary>
    public async Task<bool> SendAsync(string jobOrderNo, JobTaskDetail taskDetail, Company company, Product product)
    {
        var template = await valdaRiaToneService.GetTemplateSms(company.CompanyCode, product.SmsTemplateId ?? 0);
        var sender = await valdaRiaToneService.GetSmsSenderName(company.CompanyCode, product.SmsSenderId ?? 0);
        var docOneFile = await GetDocOneFileAsync(taskDetail, company, product);
        if (template == null || sender == null || docOneFile == null)
        {
            return false;
        }

        var customerKey = (company.CompanyCode + taskDetail.DateDocument.ToString("yyMMdd") + docOneFile.DocId).EncryptString(company.HashKey);
        var link = await shortenUrlService.GenerateShortenUrl(string.Format(appSettingsOptions.Value.DocumentUrl, company.SubDomain, customerKey), taskDetail.DocumentNo);
        if (link == null)
        {
            return false;
        }

        var message = StringFormatHelper.FormatFileName(template.Body.Replace("{{Link}}", link), taskDetail);
        var isValidate = taskDetail.SmstelNo != null && Regex.IsMatch(taskDetail.SmstelNo, @"^0\d{9}$");
        var report = await smsService.SendMessage(isValidate, jobOrderNo, taskDetail.DocumentNo, taskDetail.ConversationId, taskDetail.SmstelNo, sender.SenderName, message);
        if (report == null)
        {
            return false;
        }

        valdaRiaDbContext.SmsdeliveryReports.Add(new SmsdeliveryReport
        {
            JobOrderNo = jobOrderNo,
            AccountNo = taskDetail.DocumentNo,
            DocumentNo = taskDetail.ConversationId,
            TelNo = taskDetail.SmstelNo,
            StatusId = report.IsSuccess == false ? SmsDeliveryReportStatus.Finished : SmsDeliveryReportStatus.Waiting,
            IsSuccess = report.IsSuccess,
            Result = report.Result,
            DateCompleted = report.DateResult
        });
        await valdaRiaDbContext.SaveChangesAsync();
        return report.IsSuccess != false;
    }

    private Task<DocOneFile> GetDocOneFileAsync(JobTaskDetail taskDetail, Company company, Product product)
    {
        return docOneService.GetDocOneFileAsync(taskDetail, product.PdfNameFormat ?? company.PdfNameFormat ?? "{{Name}}", company.CompanyCode);
    }
}
