/*
 * Returns certificate rows for the companies in the signed-in user's tenant whose names contain a
 * keyword, using the tone service's status filter. It reads the user's company to find the tenant
 * and keeps the matching companies. It then requests their certificates with the given status ids,
 * pairs each certificate with its company by code, sorts the rows by company name and labels each
 * row by comparing its expiry with today's date.
 */
using valdaRia.Delivery.Domain.Interfaces.Docsign;
using valdaRia.Delivery.Domain.ViewModels.DocSign;
using valdaRia.Domain.Core.Interfaces;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Delivery.Domain.Interfaces;
using valdaRia.Delivery.Domain.Models.DocSign;

namespace valdaRia.Delivery.Application.Services
{
    public class DocSignService : IDocSignService
    {
        private readonly ISystemUser systemUser;
        private readonly ICompanyRepository companyRepository;
        private readonly IETaxGoToneService valdaRiaToneService;

        public DocSignService(ISystemUser systemUser, ICompanyRepository companyRepository, IETaxGoToneService valdaRiaToneService)
        {
            this.systemUser = systemUser;
            this.companyRepository = companyRepository;
            this.valdaRiaToneService = valdaRiaToneService;
        }

        public async Task<List<CertificateViewModel>> GetCertificate(string keyword, int[] statusIds)
        {
            var company = await companyRepository.GetByCompanyCode(systemUser.CompanyCode);
            var companys = await companyRepository.GetCompanyByTenantId(company.TenantId);
            // A null or empty keyword keeps all tenant companies. Otherwise the name match is
            // ordinal and case-sensitive.
            var companyData = companys.Where(w => ((keyword ?? "") == "" || w.CompanyName.Contains(keyword))).ToList();
            var companyCodes = companyData.Select(s => s.CompanyCode).ToList();

            // DateTime.Today is midnight, so any certificate whose DateExpired falls after
            // midnight today, including one expiring later today, gets the in-use label.
            var dateCurrent = DateTime.Today;
            // statusIds must not be null, since ToList on a null array throws
            // ArgumentNullException.
            var filterCriteria = new valdaRia.Core.Domain.ViewModels.ValdaRiaTone.CertificateFilterStatus
            {
                CompanyCodes = companyCodes,
                Statuses = statusIds.ToList()
            };

            // Certificates whose CustomerCode matches no kept company drop out of the join.
            return (from cert in await valdaRiaToneService.DocsignCertificatesByStatusAsync(filterCriteria)
                    from comp in companyData.Where(w => w.CompanyCode == cert.CustomerCode)
                    orderby comp.CompanyName
                    select new { cert, comp })
                   .Select(a => new CertificateViewModel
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
        }
    }
}
