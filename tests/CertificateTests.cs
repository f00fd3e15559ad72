using Microsoft.Extensions.DependencyInjection;
using OfficeOpenXml;
using StandIns;
using valdaRia.Delivery.Domain.Interfaces;
using valdaRia.Delivery.Domain.Interfaces.Docsign;
using valdaRia.Delivery.Domain.Models.DocSign;
using valdaRia.Domain.Core.Models;
using valdaRia.Domain.Core.ViewModels;
using Xunit;

namespace valdaRia.Delivery.Tests;

[Collection("Delivery")]
public class CertificateTests(DeliveryFixture fixture) : IAsyncLifetime
{
    /// <summary>
    /// Used as C000012's GuId and as the MainCompanyGuid of both profiles. This ties C000013 to the
    /// main company for the profile-based lookup.
    /// </summary>
    private static readonly Guid MainCompany = new("00000000-0000-0000-0000-000000000012");

    public async Task InitializeAsync()
    {
        await fixture.SeedAsync(
            new Company { CompanyCode = "C000012", CompanyName = "Acme Signing", TaxId = "0105550000012", TenantId = 12, GuId = MainCompany },
            new Company { CompanyCode = "C000013", CompanyName = "Beta Signing", TaxId = "0105550000013", TenantId = 12, CertificateCustomerCode = " " },
            new CompanyProfile { MainCompanyGuid = MainCompany, CompanyCode = "C000012" },
            new CompanyProfile { MainCompanyGuid = MainCompany, CompanyCode = "C000013" });
    }

    public Task DisposeAsync() => Task.CompletedTask;

    [Fact]
    public async Task GetCertificate_lists_the_tenant_companies_certificates_marked_active_or_expired()
    {
        using var scope = fixture.Scope("C000012");
        var docSign = scope.ServiceProvider.GetRequiredService<IDocSignService>();

        // A null name applies no name filter, and [3, 4] is the status group. The expected tuples
        // put status 4 on 1201 and status 3 on 1202 and 1203, each with its status description.
        var certificates = await docSign.GetCertificate(null, [3, 4]);

        Assert.Equal(new[] { (1201, "Acme Signing", 4, "ใช้งาน"), (1202, "Acme Signing", 3, "หมดอายุ"), (1203, "Beta Signing", 3, "หมดอายุ") },
            certificates.Select(it => (it.ApplicationId, it.CompanyName, it.statusId, it.StatusDescription)));
        // The name filter "Beta" with status 3 leaves only Beta Signing's certificate, so its tax
        // id is the one seeded for C000013.
        Assert.Equal("0105550000013", Assert.Single(await docSign.GetCertificate("Beta", [3])).TaxId);
        Assert.Equal(1201, Assert.Single(await docSign.GetCertificate(null, [4])).ApplicationId);
    }

    [Fact]
    public async Task GetCompanyCertificateAsync_keeps_the_latest_certificate_of_each_profile_company()
    {
        using var scope = fixture.Scope("C000012");

        var response = await scope.ServiceProvider.GetRequiredService<IDocSignV2Service>().GetCompanyCertificateAsync();

        // Only 1201 and 1203 remain, one per profile company, so 1202 is not returned for Acme.
        // Order() makes the check independent of response order.
        Assert.Equal(new[] { 1201, 1203 }, ((IEnumerable<Certificate>)response.Data).Select(it => it.Id).Order());
    }

    [Fact]
    public async Task GetCertificateXlsx_writes_a_workbook_with_one_row_per_certificate()
    {
        // This scope has no company, because GetCertificateXlsx takes the company code as an
        // argument.
        using var scope = fixture.Scope();
        var docSign = scope.ServiceProvider.GetRequiredService<IDocSignV2Service>();

        using var package = new ExcelPackage(await docSign.GetCertificateXlsx("C000012", new ReportQueryXlsx { StatusGroup = [3, 4] }));

        var sheet = package.Workbook.Worksheets["Datas"];
        Assert.Equal("CompanyName", sheet.Cells[1, 1].Text);
        // Row 1 holds headers. The first data row joins code and name with a hyphen and writes the
        // date as dd-MM-yyyy.
        Assert.Equal(("C000012-Acme Signing", "1201", "10-01-2026", "ใช้งาน"), (sheet.Cells[2, 1].Text, sheet.Cells[2, 2].Text, sheet.Cells[2, 4].Text, sheet.Cells[2, 6].Text));
        Assert.Equal("C000013-Beta Signing", sheet.Cells[4, 1].Text);
        // With Beta on row 4 and row 5 empty, the three certificates fill rows 2 to 4.
        Assert.Equal("", sheet.Cells[5, 1].Text);
        // An unknown company gives null rather than an empty workbook.
        Assert.Null(await docSign.GetCertificateXlsx("C999999", new ReportQueryXlsx()));
    }

    [Fact]
    public async Task IsNeedReSignAsync_holds_for_documents_before_four_hours_after_valid_from_and_caches_the_date()
    {
        using var scope = fixture.Scope();
        var certificates = scope.ServiceProvider.GetRequiredService<ICertificateService>();

        // True at 13:59:59 and false at 14:00:00 puts the cut-off exactly four hours after the
        // certificate's valid-from, at 10:00 on the same day.
        Assert.True(await certificates.IsNeedReSignAsync("C000012", new DateTime(2026, 1, 10, 13, 59, 59)));
        Assert.False(await certificates.IsNeedReSignAsync("C000012", new DateTime(2026, 1, 10, 14, 0, 0)));
        Assert.True(await certificates.IsNeedReSignAsync("C000013", new DateTime(2024, 1, 10, 13, 0, 0)));

        var tone = fixture.Server<ToneServer>();
        var removed = tone.Certificates.Where(it => it.CustomerCode == "C000012").ToList();
        tone.Certificates.RemoveAll(removed.Contains);
        try
        {
            // C000012's certificates are gone from the ToneServer, yet the answer is still true,
            // so the valid-from date read earlier is taken from a cache.
            Assert.True(await certificates.IsNeedReSignAsync("C000012", new DateTime(2026, 1, 10, 12, 0, 0)));
            // A company with no certificate at all gives false for any document date.
            Assert.False(await certificates.IsNeedReSignAsync("C000099", new DateTime(2000, 1, 1)));
        }
        finally
        {
            tone.Certificates.AddRange(removed);
        }
    }
}
