/*
 * Builds certificate information for companies from records returned by the tone service.
 * GetCompanyCertificateAsync reads the signed-in user's company, gathers the codes of its profiles
 * and returns the latest certificate per customer code. GetCertificateXlsx instead collects every
 * company that shares the given company's tenant and narrows them by keyword. It then fetches
 * their certificates filtered by status, pairs each certificate with its company, and labels it by
 * comparing its expiry with the current time. CreateTaxXlsx writes those rows into a single-sheet
 * workbook and hands it back as an in-memory stream.
 */
using AutoMapper;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.ViewModels.ValdaRiaTone;
using valdaRia.Delivery.Domain.Interfaces;
using valdaRia.Delivery.Domain.Models.DocSign;
using valdaRia.Delivery.Domain.ViewModels.DocSign;
using valdaRia.Domain.Core.Interfaces;
using valdaRia.Domain.Core.ViewModels;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using System.Drawing;
using System.IO.Compression;
using System.Net.Http.Headers;
using ZonedDateTime;

namespace valdaRia.Delivery.Application.Services;

public class DocSignV2Service(
    ISystemUser systemUser,
    IMapper mapper,
    ICompanyRepository companyRepository,
    ICompanyProfileRepository companyProfileRepository,
    IETaxGoToneService valdaRiaToneService)
    : IDocSignV2Service
{
    public async Task<ResponseMessage> GetCompanyCertificateAsync()
    {
        var company = await companyRepository.GetByCompanyCode(systemUser.CompanyCode);
        // Profiles are looked up by the main company's GuId, so the codes sent to the filter come
        // from the profile records.
        var companyProfiles = await companyProfileRepository.GetByMainCompanyGuid(company.GuId);

        var companyCodes = companyProfiles.Select(cp => cp.CompanyCode).ToList();

        var certificateFilter = new CertificateFilterDto()
        {
            CompanyCodes = companyCodes
        };

        var response = await valdaRiaToneService.DocsignCertificateFilterAsync(certificateFilter);

        // A null response yields an empty list instead of null, so the caller still receives a
        // ResponseMessage on this path.
        if (response == null)
            return new ResponseMessage(new List<CertificateViewModel>());

        // Certificates are grouped by CustomerCode, and only the one with the latest DateValidFrom
        // is kept from each group. For example, two certificates for one customer valid from day
        // 10 and day 20 reduce to the day-20 one.
        var result = response.Data.GroupBy(it => it.CustomerCode).Select(g => g.OrderByDescending(it => it.DateValidFrom).FirstOrDefault()).ToList();

        return new ResponseMessage(result);
    }

    public async Task<Stream> GetCertificateXlsx(string companyCode, ReportQueryXlsx request)
    {
        var company = await companyRepository.GetByCompanyCode(companyCode);
        // An unknown company code returns a null stream, not an empty workbook.
        if (company == null)
        {
            return null;
        }
        var companys = await companyRepository.GetCompanyByTenantId(company.TenantId);
        // An empty or null keyword keeps every tenant company. Otherwise string.Contains does an
        // ordinal, case-sensitive match on the company name.
        var companyData = companys.Where(w => (
                                               string.IsNullOrEmpty(request.Keyword) ||
                                               w.CompanyName.Contains(request.Keyword)
                                              )).ToList();

        // The certificates of every tenant company the keyword keeps are requested.
        var filterCriteria = new CertificateFilterStatus
                             {
                             CompanyCodes = companyData.Select(s => s.CompanyCode).ToList(),
                             Statuses     = request.StatusGroup != null ? request.StatusGroup.ToList() : null
                             };

        // When StatusGroup is absent, Statuses is sent as null rather than as an empty list.
        var data = await valdaRiaToneService.DocsignCertificatesByStatusAsync(filterCriteria);

        // This compares against the current moment, not midnight. A certificate expiring later
        // today is still marked in use, while one expiring earlier today is marked expired.
        var dateCurrent = ZonedDateTimeHelper.Now;

        // Each certificate is paired with every kept company whose code equals its CustomerCode.
        // Certificates for companies the keyword removed therefore drop out, and rows are sorted
        // by company name.
        var certs = (from cert in data
                     from comp in companyData.Where(w => w.CompanyCode == cert.CustomerCode)
                     orderby comp.CompanyName
                     select new { cert, comp });

        // Both status fields use the same comparison, so statusId and StatusDescription agree on
        // every row.
        var result = certs.Select(a => new CertificateViewModel
        {
            CompanyCode = a.comp.CompanyCode,
            CompanyName = a.comp.CompanyName,
            ApplicationId = a.cert.Id,
            TaxId = a.comp.TaxId,
            DateValidFrom = a.cert.DateValidFrom,
            DateExpired = a.cert.DateExpired,
            statusId = a.cert.DateExpired > dateCurrent ? (int)CertificateStatus.ใช้งาน : (int)CertificateStatus.หมดอายุ,
            StatusDescription = a.cert.DateExpired > dateCurrent ? "ใช้งาน" : "หมดอายุ",
        }).ToList();

        return CreateTaxXlsx(result);
    }

    /// <summary>
    /// Writes one header row and then one row per certificate in list order, starting at row 2. An
    /// empty list yields a workbook with headers only.
    /// </summary>
    private static Stream CreateTaxXlsx(List<CertificateViewModel> datas)
    {
        // creating Excel (EPPlus) 
        using (var package = new ExcelPackage())
        {
            // get handle to the worksheets
            var worksheetData = package.Workbook.Worksheets.Add("Datas");

            worksheetData.TabColor = Color.Black;
            worksheetData.DefaultRowHeight = 12;

            worksheetData.Row(1).Height = 20;
            worksheetData.Row(1).Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
            worksheetData.Row(1).Style.Font.Bold = true;

            worksheetData.Cells[1, 1].Value = "CompanyName";
            worksheetData.Cells[1, 2].Value = "ApplicationId";
            worksheetData.Cells[1, 3].Value = "TaxId";
            worksheetData.Cells[1, 4].Value = "DateValidFrom";
            worksheetData.Cells[1, 5].Value = "DateExpired";
            worksheetData.Cells[1, 6].Value = "StatusDescription";

            var row = 2;
            foreach (var certificate in datas)
            {
                // The first column joins code and name with a hyphen. For example, code A1 and
                // name North give A1-North.
                worksheetData.Cells[row, 1].Value = certificate.CompanyCode + "-" + certificate.CompanyName;
                worksheetData.Cells[row, 2].Value = certificate.ApplicationId;
                worksheetData.Cells[row, 3].Value = certificate.TaxId;
                // Only the date part is written, as dd-MM-yyyy text. A missing date becomes an
                // empty string.
                worksheetData.Cells[row, 4].Value = certificate.DateValidFrom?.Date.ToString("dd-MM-yyyy") ?? string.Empty;
                worksheetData.Cells[row, 5].Value = certificate.DateExpired?.Date.ToString("dd-MM-yyyy") ?? string.Empty;
                worksheetData.Cells[row, 6].Value = certificate.StatusDescription;
                row++;
            }
            // The bytes are copied out before the package is disposed at the end of the using
            // block, so the returned stream stays readable afterwards.
            return new MemoryStream(package.GetAsByteArray());
        }
    }
}
