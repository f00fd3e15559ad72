using Microsoft.Extensions.Options;
using TKSLibrary;
using valdaRia.Core.Domain.Helpers;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.Models;
using valdaRia.Core.Domain.Models.Enums;
using valdaRia.Core.Domain.ViewModels.ValdaRiaTone;
using valdaRia.Delivery.Domain.Interfaces;
using valdaRia.Delivery.Domain.Models.TOne;
using valdaRia.Domain.Core.Extensions;
using valdaRia.Domain.Core.Models;
using ZonedDateTime;

namespace valdaRia.Delivery.Domain.CommandHandlers;

/// <summary>
/// Copies documents' PDF and XML from their output folder into the DocOne store, laid out as
/// DownloadService reads it (DocOne path / company / issue date yyyyMMdd / PDF or XML / name), and
/// registers each stored file on the document API. A source file that is missing is neither
/// copied nor registered and makes the result false; the other files still go on. The integrity
/// fix stores only the files the product sends (its WorkingFlag) that DocOne does not hold yet.
/// </summary>
public class DocOneFileStore
{
    private readonly IConfigurationRepository configurationRepository;
    private readonly ICompanyRepository companyRepository;
    private readonly IProductRepository productRepository;
    private readonly IOptions<AppSettings> appSettings;
    private readonly IETaxGoToneService valdaRiaToneService;

    public DocOneFileStore(IConfigurationRepository configurationRepository, ICompanyRepository companyRepository, IProductRepository productRepository, IOptions<AppSettings> appSettings, IETaxGoToneService valdaRiaToneService)
    {
        this.configurationRepository = configurationRepository;
        this.companyRepository = companyRepository;
        this.productRepository = productRepository;
        this.appSettings = appSettings;
        this.valdaRiaToneService = valdaRiaToneService;
    }

    public Task<bool> StoreAsync(List<JobTaskDetail> details) => StoreAsync(details, false);

    public Task<bool> StoreMissingAsync(List<JobTaskDetail> details) => StoreAsync(details, true);

    private async Task<bool> StoreAsync(List<JobTaskDetail> details, bool missingOnly)
    {
        var docOnePath = await configurationRepository.GetValueByIdAsync(ConfigType.DocOne);
        var stored = true;
        foreach (var detail in details)
        {
            var company = await companyRepository.GetByCompanyCode(detail.CompanyCode);
            var product = await productRepository.GetProductDetailByCompany(detail.ProductCode, detail.CompanyCode, detail.TemplateNo);
            // The stored PDF carries the name DocOneService.GetDocOneFileAsync searches for.
            var pdfName = StringFormatHelper.FormatFileName(product?.PdfNameFormat ?? company.PdfNameFormat ?? "{{Name}}", detail, null, null, true) + ".pdf";
            var xmlName = detail.DocumentNo + ".xml";
            var workings = (Workings)(product?.WorkingFlag ?? 0);
            if (!missingOnly || await IsMissingAsync(detail, workings.HasFlag(Workings.SendPdf), pdfName))
            {
                stored &= await StoreFileAsync(docOnePath, detail, appSettings.Value.GetPdfFile(company, product, detail), "PDF", pdfName);
            }
            if (!missingOnly || await IsMissingAsync(detail, workings.HasFlag(Workings.SendXml), xmlName))
            {
                stored &= await StoreFileAsync(docOnePath, detail, appSettings.Value.GetXmlFile(company, product, detail), "XML", xmlName);
            }
        }
        return stored;
    }

    /// <summary>
    /// An expected file is missing when the document API holds no record of its name for the
    /// document's output day and issue date, looked up as the integrity check looks them up.
    /// </summary>
    private async Task<bool> IsMissingAsync(JobTaskDetail detail, bool expected, string fileName)
    {
        if (!expected)
        {
            return false;
        }
        var files = await valdaRiaToneService.DocFileFilter(new SearchDocFileDto
        {
            Search = fileName,
            CompanyCode = detail.CompanyCode,
            ProductCode = detail.ProductCode,
            DateCycle = detail.DateCreated.ToDefaultDateString(),
            IssueDate = detail.DateDocument.ToDefaultDateString(),
            Extension = Path.GetExtension(fileName)
        });
        return files?.Any(it => string.Equals(it.FileName, fileName, StringComparison.OrdinalIgnoreCase)) != true;
    }

    private async Task<bool> StoreFileAsync(string docOnePath, JobTaskDetail detail, string source, string typeFolder, string fileName)
    {
        if (!File.Exists(source))
        {
            return false;
        }

        var target = Path.Combine(docOnePath, detail.CompanyCode, detail.DateDocument.ToString("yyyyMMdd", CultureInfoHelper.CultureInfoEN), typeFolder, fileName);
        Directory.CreateDirectory(Path.GetDirectoryName(target));
        File.Copy(source, target, true);

        // Id1 is the issue date as GetDocOneFileAsync asks for it; DateCycle is the output day,
        // as the integrity check looks it up and the file manager's folders show it.
        var inserted = await valdaRiaToneService.InsertDocOneFile(new DocOneFile
        {
            FileName = fileName,
            Id1 = detail.DateDocument.ToString(detail.DateDocument.Hour == 0 ? "yyyy-MM-dd" : "yyyy-MM-ddTHH:mm:ss", CultureInfoHelper.CultureInfoEN),
            Id3 = new FileInfo(target).Length.ToString(),
            DateCycle = detail.DateCreated.Date,
            DateCreated = ZonedDateTimeHelper.Now,
            CustomerCode = detail.CompanyCode,
            ProductCode = detail.ProductCode,
            AccountName = detail.BuyerName,
            AbsolutePath = target
        });
        return inserted != null;
    }
}
