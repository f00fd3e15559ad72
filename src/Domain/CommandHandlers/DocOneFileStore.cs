using Microsoft.Extensions.Options;
using TKSLibrary;
using valdaRia.Core.Domain.Helpers;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.Models;
using valdaRia.Core.Domain.Models.Enums;
using valdaRia.Delivery.Domain.Interfaces;
using valdaRia.Delivery.Domain.Models.TOne;
using valdaRia.Domain.Core.Models;
using ZonedDateTime;

namespace valdaRia.Delivery.Domain.CommandHandlers;

/// <summary>
/// Copies documents' PDF and XML from their output folder into the DocOne store, laid out as
/// DownloadService reads it (DocOne path / company / issue date yyyyMMdd / PDF or XML / name), and
/// registers each stored file on the document API. A source file that is missing is neither
/// copied nor registered and makes the result false; the other files still go on.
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

    public async Task<bool> StoreAsync(List<JobTaskDetail> details)
    {
        var docOnePath = await configurationRepository.GetValueByIdAsync(ConfigType.DocOne);
        var stored = true;
        foreach (var detail in details)
        {
            var company = await companyRepository.GetByCompanyCode(detail.CompanyCode);
            var product = await productRepository.GetProductDetailByCompany(detail.ProductCode, detail.CompanyCode, detail.TemplateNo);
            // The stored PDF carries the name DocOneService.GetDocOneFileAsync searches for.
            var pdfName = StringFormatHelper.FormatFileName(product?.PdfNameFormat ?? company.PdfNameFormat ?? "{{Name}}", detail, null, null, true) + ".pdf";
            stored &= await StoreFileAsync(docOnePath, detail, appSettings.Value.GetPdfFile(company, product, detail), "PDF", pdfName);
            stored &= await StoreFileAsync(docOnePath, detail, appSettings.Value.GetXmlFile(company, product, detail), "XML", detail.DocumentNo + ".xml");
        }
        return stored;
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
        // as the integrity check looks it up.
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
