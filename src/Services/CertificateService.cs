namespace valdaRia.Delivery.Application.Services;

using valdaRia.Core.Domain.Interfaces;
using System.Threading.Tasks;
using valdaRia.Delivery.Domain.Interfaces.Docsign;
using TKSLibrary;
using valdaRia.Delivery.Domain.Interfaces;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;

/// <summary>
/// Provides services for managing certificates, including checking if a resign is needed and retrieving certificate start dates.
/// </summary>
public class CertificateService : ICertificateService
{
    private readonly ICompanyRepository companyRepository;
    private readonly IDistributedCache cache;
    private const string CacheKeyFormat = "DateCertStart_{0}";
    private const string CacheDataFormat = "yyyy-MM-dd HH:mm:ss";
    private readonly IETaxGoToneService valdaRiaToneService;

    /// <summary>
    /// Initializes a new instance of the <see cref="CertificateService"/> class.
    /// </summary>
    /// <param name="companyRepository">The company repository.</param>
    /// <param name="cache">The distributed cache for caching certificate start dates.</param>
    /// <param name="valdaRiaToneService">The valdaRiaTone service.</param>
    public CertificateService(ICompanyRepository companyRepository, IDistributedCache cache, IETaxGoToneService valdaRiaToneService)
    {
        this.companyRepository = companyRepository;
        this.cache = cache;
        this.valdaRiaToneService = valdaRiaToneService;
    }

    /// <summary>
    /// Determines if a resign is needed for the certificate based on the company code and creation date.
    /// </summary>
    /// <param name="companyCode">The company code.</param>
    /// <param name="dateCreated">The creation date of the document.</param>
    /// <returns>A task that represents the asynchronous operation, with a result indicating whether a resign is needed.</returns>
    public async Task<bool> IsNeedReSignAsync(string companyCode, DateTime dateCreated)
    {
        // When the company has a CertificateCustomerCode, that code replaces the company code, so
        // companies sharing a certificate use one start date and one cache entry.
        var CertificateCustomerCode = await companyRepository.GetAll()
            .AsNoTracking()
            .Where(it => it.CompanyCode == companyCode)
            .Select(it => it.CertificateCustomerCode)
            .FirstOrDefaultAsync();

        if (!string.IsNullOrWhiteSpace(CertificateCustomerCode))
        {
            companyCode = CertificateCustomerCode;
        }
        var dateValidFrom = await GetCertificateStartDate(companyCode);
        if (dateValidFrom == null)
        {
            return false;
        }

        // Re-signing applies only to documents created before valid-from plus 4 hours. With
        // valid-from 10:00, a document created at 13:59 returns true and one created at 14:00
        // returns false. If no certificate is found, this returns false.
        return dateCreated < dateValidFrom.Value.AddHours(4);
    }

    /// <summary>
    /// Retrieves the certificate start date for a given company code.
    /// </summary>
    /// <param name="companyCode">The company code.</param>
    /// <returns>A task that represents the asynchronous operation, with a result containing the certificate start date, or null if not found.</returns>
    private async Task<DateTime?> GetCertificateStartDate(string companyCode)
    {
        // One entry per code, e.g. "DateCertStart_C01". The value is written and parsed with the
        // same format and culture, so it round-trips at whole-second precision and fractional
        // seconds are lost.
        string cacheKey = string.Format(CacheKeyFormat, companyCode);

        var cacheData = await cache.GetStringAsync(cacheKey);

        if (cacheData != null)
        {
            return DateTime.ParseExact(cacheData, CacheDataFormat, CultureInfoHelper.CultureInfoEN);
        }

        // The code passed here may already be a certificate customer code. If the lookup finds no
        // row, or a row with an empty code, the passed code itself is used.
        var CertificateCustomerCode = await companyRepository.GetAll()
            .AsNoTracking()
            .Where(it => it.CompanyCode == companyCode)
            .Select(it => it.CertificateCustomerCode)
            .FirstOrDefaultAsync();

        if (string.IsNullOrWhiteSpace(CertificateCustomerCode))
        {
            CertificateCustomerCode = companyCode;
        }

        var certificate = await valdaRiaToneService.DocsignCertificatesByCustomerCodeAsync(CertificateCustomerCode);

        // A missing certificate or date is not cached, so every later call queries the service
        // again.
        if (certificate?.DateValidFrom is null) return null;

        // The entry expires one hour after it is written, so a renewed certificate's date is
        // picked up within an hour.
        await cache.SetStringAsync(
            cacheKey,
            certificate.DateValidFrom.Value.ToString(CacheDataFormat, CultureInfoHelper.CultureInfoEN),
            new DistributedCacheEntryOptions
            {
                AbsoluteExpirationRelativeToNow = TimeSpan.FromHours(1)
            });
        return certificate.DateValidFrom.Value;
    }
}
