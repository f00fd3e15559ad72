using TKSLibrary;
using valdaRia.Core.Domain.Models;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Core.Domain.Helpers;

/// <summary>
/// Where a job task's document was written: under the product's base path, else the company's,
/// a folder per creation day with PDF and XML subfolders. The PDF is named by the product's name
/// format, else the company's, else {{Name}}; the XML by the document number.
/// </summary>
public static class DocumentFileHelper
{
    public static string GetPdfFile(this AppSettings appSettings, Company company, Product product, JobTaskDetail taskDetail)
    {
        var pdfNameFormat = product?.PdfNameFormat ?? company.PdfNameFormat ?? "{{Name}}";
        return Path.Combine(GetFolder(appSettings, company, product, taskDetail), "PDF", StringFormatHelper.FormatFileName(pdfNameFormat, taskDetail, pdfDocName: null) + ".pdf");
    }

    public static string GetXmlFile(this AppSettings appSettings, Company company, Product product, JobTaskDetail taskDetail)
    {
        return Path.Combine(GetFolder(appSettings, company, product, taskDetail), "XML", taskDetail.DocumentNo + ".xml");
    }

    private static string GetFolder(AppSettings appSettings, Company company, Product product, JobTaskDetail taskDetail)
    {
        return appSettings.CreatePath(_basePath: product?.BasePath ?? company.BasePath, folderName: taskDetail.DateCreated.ToString("yyyyMMdd", CultureInfoHelper.CultureInfoEN));
    }
}
