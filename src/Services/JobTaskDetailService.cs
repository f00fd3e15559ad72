/*
 * Loads one job task document by EtaxNo and DocumentNo, fetches its company and product, gets the
 * PDF path from AppSettings.GetPdfFile, and sends one message with that PDF attached to the given
 * address. A non-empty PickupDirectoryLocation makes SmtpClient write the message into that folder
 * instead of connecting to Host and Port.
 */
using System.Net.Mail;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using valdaRia.Core.Domain.Helpers;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.Models;
using valdaRia.Delivery.Domain.Interfaces;

namespace valdaRia.Delivery.Application.Services;

/// <summary>
/// Mails a job task's document, its PDF attached, straight to an address through the mail server
/// in SmtpSettings.
/// </summary>
public class JobTaskDetailService : IJobTaskDetailService
{
    private readonly IJobTaskDetailRepository jobTaskDetailRepository;
    private readonly ICompanyRepository companyRepository;
    private readonly IProductRepository productRepository;
    private readonly IOptions<AppSettings> appSettingsOptions;
    private readonly IOptions<SmtpSettings> smtpSettingsOptions;

    public JobTaskDetailService(
        IJobTaskDetailRepository jobTaskDetailRepository,
        ICompanyRepository companyRepository,
        IProductRepository productRepository,
        IOptions<AppSettings> appSettingsOptions,
        IOptions<SmtpSettings> smtpSettingsOptions)
    {
        this.jobTaskDetailRepository = jobTaskDetailRepository;
        this.companyRepository = companyRepository;
        this.productRepository = productRepository;
        this.appSettingsOptions = appSettingsOptions;
        this.smtpSettingsOptions = smtpSettingsOptions;
    }

    /// <summary>
    /// False when the document or its PDF is not found.
    /// </summary>
    public async Task<bool> SendDocumentToBuyer(string etaxNo, string documentNo, string emailAddress, bool resendRequested = false)
    {
        // AsNoTracking keeps the row out of the change tracker, as nothing is saved; the two
        // values form JobTaskDetail's composite key, so at most one row matches.
        var taskDetail = await jobTaskDetailRepository.GetAll().AsNoTracking()
            .FirstOrDefaultAsync(it => it.EtaxNo == etaxNo && it.DocumentNo == documentNo);
        if (taskDetail == null)
        {
            return false;
        }

        var company = await companyRepository.GetByCompanyCode(taskDetail.CompanyCode);
        // All three of Product's key parts come from the detail row.
        var product = await productRepository.GetProductDetailByCompany(taskDetail.ProductCode, taskDetail.CompanyCode, taskDetail.TemplateNo);
        var pdfFile = appSettingsOptions.Value.GetPdfFile(company, product, taskDetail);
        // Without the PDF no message is built, so nothing is sent without its attachment.
        if (!File.Exists(pdfFile))
        {
            return false;
        }

        var settings = smtpSettingsOptions.Value;
        // Subject example: resendRequested true and document INV-1 give "Resent: e-Tax document
        // INV-1"; false leaves the prefix off.
        using var message = new MailMessage(settings.From, emailAddress)
        {
            Subject = (resendRequested ? "Resent: " : "") + $"e-Tax document {taskDetail.DocumentNo}",
            Body = $"Please find attached e-Tax document {taskDetail.DocumentNo} from {company.CompanyName}."
        };
        // Disposing the message at method end also disposes this attachment.
        message.Attachments.Add(new Attachment(pdfFile, "application/pdf"));
        using var client = new SmtpClient(settings.Host, settings.Port);
        if (!string.IsNullOrEmpty(settings.PickupDirectoryLocation))
        {
            client.DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory;
            // SmtpClient accepts only an absolute pickup path, so a relative setting is resolved
            // against the current directory.
            client.PickupDirectoryLocation = Path.GetFullPath(settings.PickupDirectoryLocation);
        }
        // Send errors surface as exceptions here, not as false; true means sending finished.
        await client.SendMailAsync(message);
        return true;
    }
}
