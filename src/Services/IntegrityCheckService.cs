/*
 * Scans recent documents of active companies for missing PDF or XML files and asks for a repair
 * through the mediator. VerifyDocOneIntegrityAsync goes through companies, then their active
 * products whose document-one setting is on, then matching documents created in a recent time
 * window. For each document it runs two file searches and passes the results to NeedFix, which
 * compares them with the product's working flags. A FixMissingDocOneFileCommand is sent only when
 * an expected file type is absent. Nothing is written here, and all database reads are untracked.
 */
using System.Linq.Expressions;
using valdaRia.Core.Domain.Commands;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.Models.Enums;
using valdaRia.Core.Domain.ViewModels.ValdaRiaTone;
using valdaRia.Delivery.Domain.Interfaces;
using valdaRia.Domain.Core.Bus;
using valdaRia.Domain.Core.Extensions;
using valdaRia.Domain.Core.Interfaces;
using valdaRia.Domain.Core.Models;
using Microsoft.EntityFrameworkCore;
using TKSLibrary.FluentDateTime;

namespace valdaRia.Delivery.Application.Services;

public class IntegrityCheckService : IIntegrityCheckService
{
    private readonly IProductRepository productRepository;
    private readonly IJobTaskDetailRepository jobTaskDetailRepository;
    private readonly ICompanyRepository companyRepository;
    private readonly IDateTimeService dateTimeService;
    private readonly IMediatorHandler mediator;
    private readonly IETaxGoToneService valdaRiaToneService;

    public IntegrityCheckService(IProductRepository productRepository, IJobTaskDetailRepository jobTaskDetailRepository, ICompanyRepository companyRepository, IDateTimeService dateTimeService, IMediatorHandler mediator, IETaxGoToneService valdaRiaToneService) 
    {
        this.productRepository = productRepository;
        this.jobTaskDetailRepository = jobTaskDetailRepository;
        this.companyRepository = companyRepository;
        this.dateTimeService = dateTimeService;
        this.mediator = mediator;
        this.valdaRiaToneService = valdaRiaToneService;
    }
    
    public async Task VerifyDocOneIntegrityAsync()
    {
        var companies = await companyRepository.GetAll().AsNoTracking().Where(it => it.IsActive == true).ToListAsync();
        // The window starts at the top of the hour two hours back and ends now. For example, at
        // 14:37 it covers 12:00 to 14:37, so the window is always between two and three hours
        // long.
        DateTime dateStart = dateTimeService.Now.AddHours(-2).SetMinute(0).SetSecond(0);
        DateTime dateEnd = dateTimeService.Now;
        
        foreach (var company in companies)
        {
            var products = await productRepository.GetProductByCompany(company.CompanyCode);
            // IsActive is nullable, and null counts as inactive.
            foreach (var product in products.Where(it => it.IsActive.GetValueOrDefault()))
            {
                // A product-level setting, when present, overrides the company's; a null product
                // setting falls back to the company value.
                if (product.IsDocOne ?? company.IsDocOne)
                {
                    // The stored WorkingFlag number is read as a Workings flag set, which NeedFix
                    // uses to decide which file types are expected.
                    Workings workingFlag = (Workings)product.WorkingFlag;

                    // Matches on company, product and template, plus the fixed status value and
                    // the creation window; both ends of the window are inclusive.
                    var documents = await jobTaskDetailRepository.GetAll().AsNoTracking()
                        .Where(it => it.CompanyCode == company.CompanyCode
                                     && it.ProductCode == product.ProductCode
                                     && it.TemplateNo == product.TemplateNo
                                     && it.StatusId == 9999
                                     && it.DateCreated >= dateStart
                                     && it.DateCreated <= dateEnd)
                        .ToListAsync();
                        foreach (var document in documents)
                        {
                            // Files are looked up by the document's own number, creation date
                            // cycle and issue date as strings, so both dates must match the
                            // format the file filter expects.
                            var date = document.DateCreated.ToDefaultDateString();
                            var issueDate = document.DateDocument.ToDefaultDateString();
                            
                            SearchDocFileDto request = new()
                            {
                                CompanyCode = company.CompanyCode,
                                ProductCode = product.ProductCode,
                                DateCycle = date,
                                IssueDate = issueDate,
                                Extension = ".pdf",
                                Search = document.DocumentNo,
                            };
                            
                            var pdfFiles = await valdaRiaToneService.DocFileFilter(request);
                            
                            // The same request object is reused, so only the extension changes
                            // between the two searches; the PDF search must finish before this
                            // change.
                            request.Extension = ".xml";
                            var xmlFiles = await valdaRiaToneService.DocFileFilter(request);

                            if (!pdfFiles.Any() || !xmlFiles.Any())
                            {
                                // A missing file only matters if the product is set to send that
                                // type. For example, a PDF-only product with a PDF present and no
                                // XML needs no fix.
                                if (NeedFix(workingFlag, pdfFiles.Any(), xmlFiles.Any()))
                                {
                                    await mediator.SendCommand(
                                        new FixMissingDocOneFileCommand(document.EtaxNo!, document.DocumentNo!));
                                }
                            }
                        }
                    }
                }
            }
        }

    /// <summary>
    /// Returns true when some file type that the flags expect is absent. Example: with SendPdf and
    /// SendXml set, hasPdf true and hasXml false give pdfOk true and xmlOk false, so the result is
    /// true. With only SendPdf set, the same inputs give xmlOk true and a result of false.
    /// </summary>
    private static bool NeedFix(Workings workings, bool hasPdf, bool hasXml)
    {
        bool expectPdf = workings.HasFlag(Workings.SendPdf);
        bool expectXml = workings.HasFlag(Workings.SendXml);

        // A type that is not expected always counts as fine; an expected type is fine only if it
        // was found.
        bool pdfOk  = !expectPdf || (expectPdf  == hasPdf);
        bool xmlOk  = !expectXml || (expectXml  == hasXml);
        return !(pdfOk && xmlOk);
    }
}
