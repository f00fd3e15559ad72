/*
 * One company row, keyed by CompanyCode in ValdaRiaDbContext: names, customer and tax codes,
 * tenant and GUID ids, feature flags, active and DocOne flags, output and base paths, a PDF name
 * format, a subdomain, and SFTP connection settings whose port may be null.
 */
using valdaRia.Domain.Core.Enums;

namespace valdaRia.Domain.Core.Models;

public class Company
{
    public string CompanyCode { get; set; }
    public string CompanyName { get; set; }
    public string CustomerCode { get; set; }
    public string CertificateCustomerCode { get; set; }
    public string TaxId { get; set; }
    public int TenantId { get; set; }
    public Guid GuId { get; set; }
    public DateTime DateCreated { get; set; }
    /// <summary>
    /// Several flags can be set at once, so test one with HasFlag or a bitwise and.
    /// </summary>
    public EnabledFeatures EnabledFeatures { get; set; }
    public string HashKey { get; set; }
    public bool? IsActive { get; set; }
    public bool IsDocOne { get; set; }
    public string OutputPath { get; set; }
    public string BasePath { get; set; }
    public string PdfNameFormat { get; set; }
    public string SubDomain { get; set; }
    public string SftpHost { get; set; }
    public int? SftpPort { get; set; }
    public string SftpUserName { get; set; }
    public string SftpPrivateKey { get; set; }
    public string SftpRemoteFolder { get; set; }
}
