using EventBus.Abstractions;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using StandIns;
using System.Globalization;
using valdaRia.Core.Domain.Commands;
using valdaRia.Core.Domain.Helpers;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.Models;
using valdaRia.Core.Domain.Models.Enums;
using valdaRia.Delivery.Domain.Commands.DocOne;
using valdaRia.Delivery.Domain.Interfaces;
using valdaRia.Delivery.Domain.IntegrationEvents;
using valdaRia.Delivery.Domain.ViewModels.FileManagements;
using valdaRia.Domain.Core.Bus;
using valdaRia.Domain.Core.Interfaces;
using valdaRia.Domain.Core.Models;
using Xunit;
using ZonedDateTime;

namespace valdaRia.Delivery.Tests;

/// <summary>
/// This class shares the fixture and the ToneServer file list with the other "Delivery" tests.
/// </summary>
[Collection("Delivery")]
public class DocOneStoreTests(DeliveryFixture fixture)
{
    [Fact]
    public async Task Downloads_by_document_id_and_by_date_range_zip_the_files_under_date_type_and_name()
    {
        var store = await StoreAsync();
        var output = fixture.Folder("output-C000503");
        await fixture.SeedAsync(
            new Company { CompanyCode = "C000503", IsDocOne = true, OutputPath = output },
            new Product { CompanyCode = "C000503", ProductCode = "P503", TemplateNo = "T1", IsDocOne = false });
        // The store lays files out as company/yyyyMMdd/TYPE/name. T02_STRAY.pdf has no record and
        // must not appear in any download.
        Write(Path.Combine(store, "C000503", "20260201", "XML", "D1.xml"), "<d1/>");
        Write(Path.Combine(store, "C000503", "20260201", "PDF", "INV_D1.pdf"), "d1 pdf");
        Write(Path.Combine(store, "C000503", "20260201", "PDF", "T02_STRAY.pdf"), "no record");
        // D2 exists only in the company's output Daily folder and has no record.
        Write(Path.Combine(output, "Daily", "20260202", "PDF", "INV_D2.pdf"), "d2 pdf");
        var files = fixture.Server<ToneServer>().Files;
        // The guard stops the records being added a second time when the shared server already
        // holds them.
        if (!files.Any(it => it.DocId == 5030001))
        {
            files.Add(new() { DocId = 5030001, FileName = "D1.xml", Id1 = "2026-02-01", CustomerCode = "C000503", ProductCode = "P503" });
            files.Add(new() { DocId = 5030002, FileName = "INV_D1.pdf", Id1 = "2026-02-01T10:30:00", DateCycle = new DateTime(2026, 2, 1), CustomerCode = "C000503", ProductCode = "P503" });
        }
        using var scope = fixture.Scope("C000503");
        var downloads = scope.ServiceProvider.GetRequiredService<IDownloadService>();
        var user = scope.ServiceProvider.GetRequiredService<ISystemUser>();

        // The zip is named after the document id, and each entry sits under date/TYPE/name.
        var xml = await downloads.DownloadByDocumentId("D1", "xml", user, "10.5.10.1");
        Assert.Equal("D1.zip", xml.FileDownloadName);
        Assert.Equal(new[] { ("20260201/XML/D1.xml", "<d1/>") }, await DocOneTests.EntriesAsync(xml));
        var pdf = await downloads.DownloadByDocumentId("INV_D1", "pdf", user, "10.5.10.2");
        Assert.Equal(new[] { ("20260201/PDF/INV_D1.pdf", "d1 pdf") }, await DocOneTests.EntriesAsync(pdf));
        // Thai culture uses the Buddhist calendar, so 2026 would read 2569. The expected names
        // stay Gregorian regardless of culture.
        CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("th-TH");
        var range = await downloads.DownloadFilterByDateTime(new DownloadByDateTimeModel { StartDate = new DateTime(2026, 2, 1), EndDate = new DateTime(2026, 2, 2), DocumentTypes = ["xml", "pdf"] }, user, "10.5.10.3");
        Assert.Equal("20260201-20260202.zip", range.FileDownloadName);
        // The range download picks up D2 from the output folder even though D2 has no record.
        Assert.Equal(new[] { ("20260201/XML/D1.xml", "<d1/>"), ("20260201/PDF/INV_D1.pdf", "d1 pdf"), ("20260202/PDF/INV_D2.pdf", "d2 pdf") }, await DocOneTests.EntriesAsync(range));
    }

    [Fact]
    public async Task Integrity_check_stores_the_files_of_each_finished_document_missing_from_docone()
    {
        var store = await StoreAsync();
        // Working flag 3 with status 9999 expects both the PDF and the XML of each document.
        var detail = await DocumentAsync("C000505", "P505", 3, "E505", "F1", 9999);
        await DocumentAsync("C000505", "P505", 3, "E505", "F2", 9999);
        using var scope = fixture.Scope();

        await scope.ServiceProvider.GetRequiredService<IIntegrityCheckService>().VerifyDocOneIntegrityAsync();

        var records = fixture.Server<ToneServer>().Files.Where(it => it.CustomerCode == "C000505").ToList();
        Assert.Equal(new[] { "INV_F1.pdf", "F1.xml", "INV_F2.pdf", "F2.xml" }, records.Select(it => it.FileName));
        // The XML is stored under the issue date, 20260301. DateCycle takes the date the document
        // was created.
        Assert.Equal((Path.Combine(store, "C000505", "20260301", "XML", "F1.xml"), detail.DateCreated.Date), (records[1].AbsolutePath, records[1].DateCycle));
        Assert.Equal("<F1/>", File.ReadAllText(records[1].AbsolutePath));
    }

    [Theory]
    [InlineData(2, true, false, true)]
    [InlineData(2, false, true, false)]
    public async Task Integrity_check_fixes_a_document_only_when_a_file_its_product_sends_is_missing(int workingFlag, bool hasPdf, bool hasXml, bool fixes)
    {
        await StoreAsync();
        // The product code encodes the case. P210, for example, means flag 2, PDF present and no
        // XML. This keeps each case's count separate from the others.
        var productCode = $"P{workingFlag}{(hasPdf ? 1 : 0)}{(hasXml ? 1 : 0)}";
        var detail = await DocumentAsync("C000506", productCode, workingFlag, "E506" + productCode, "G" + productCode, 9999);
        var files = fixture.Server<ToneServer>().Files;
        // Only file names not yet registered are added, because the server list outlives each
        // theory case.
        foreach (var fileName in new[] { hasPdf ? $"INV_{detail.DocumentNo}.pdf" : null, hasXml ? detail.DocumentNo + ".xml" : null }.OfType<string>().Where(it => !files.Any(file => file.FileName == it)))
        {
            files.Add(new() { FileName = fileName, Id1 = "2026-03-01", DateCycle = detail.DateCreated.Date, CustomerCode = "C000506", ProductCode = productCode });
        }
        var before = files.Count(it => it.ProductCode == productCode);
        using var scope = fixture.Scope();

        await scope.ServiceProvider.GetRequiredService<IIntegrityCheckService>().VerifyDocOneIntegrityAsync();

        // Under flag 2 only the XML is expected. A missing XML record adds one record; a missing
        // PDF record leaves the count unchanged.
        Assert.Equal(before + (fixes ? 1 : 0), files.Count(it => it.ProductCode == productCode));
    }

    [Fact]
    public async Task Fix_stores_only_the_expected_files_missing_from_docone()
    {
        await StoreAsync();
        var detail = await DocumentAsync("C000508", "P508", 2, "E508", "J1", 9999);
        // The PDF is removed from disk, but flag 2 expects only the XML, so no PDF may be stored.
        File.Delete(Path.Combine(fixture.Folder("output-C000508"), detail.DateCreated.ToString("yyyyMMdd"), "PDF", "INV_J1.pdf"));
        using var scope = fixture.Scope();
        var mediator = scope.ServiceProvider.GetRequiredService<IMediatorHandler>();

        Assert.True(await mediator.SendCommand(new FixMissingDocOneFileCommand("E508", "J1")));
        // A second run still returns true and adds no duplicate, as the Single below checks.
        Assert.True(await mediator.SendCommand(new FixMissingDocOneFileCommand("E508", "J1")));

        Assert.Equal("J1.xml", Assert.Single(fixture.Server<ToneServer>().Files, it => it.CustomerCode == "C000508").FileName);
    }

    [Fact]
    public async Task ProcessTaskDocOne_event_stores_and_registers_the_files_of_each_finished_document()
    {
        var store = await StoreAsync();
        // Working flag 0: no file is expected, so the integrity check never repairs these.
        await DocumentAsync("C000507", "P507", 0, "E507", "H1", 9999, "{{DocumentNo}}-{{DateDocument}}");
        var second = await DocumentAsync("C000507", "P507", 0, "E507", "H2", 9999, "{{DocumentNo}}-{{DateDocument}}");
        // Status 1 marks H3 as unfinished, so its files are not stored.
        await DocumentAsync("C000507", "P507", 0, "E507", "H3", 1, "{{DocumentNo}}-{{DateDocument}}");
        // H2 loses its XML on disk, so only its PDF is registered.
        File.Delete(Path.Combine(fixture.Folder("output-C000507"), second.DateCreated.ToString("yyyyMMdd"), "XML", "H2.xml"));

        await fixture.Services.GetRequiredService<IEventBus>().PublishAsync(new ProcessTaskDocOneIntegrationEvent("E507"));

        var records = fixture.Server<ToneServer>().Files.Where(it => it.CustomerCode == "C000507").ToList();
        // PDF names follow PdfNameFormat: document number and issue date, giving H1-20260301.
        Assert.Equal(new[] { "H1-20260301.pdf", "H1.xml", "H2-20260301.pdf" }, records.Select(it => it.FileName));
        Assert.All(records, it => Assert.Equal(Path.Combine(store, "C000507", "20260301", Path.GetExtension(it.FileName).TrimStart('.').ToUpper(), it.FileName), it.AbsolutePath));
        Assert.Equal("PDF of H1", File.ReadAllText(records[0].AbsolutePath));
        // Id3 holds the file size. "PDF of H1" is 9 characters, which is 9 bytes in UTF-8.
        Assert.Equal(("2026-03-01", "9", "Buyer H1", "P507"), (records[0].Id1, records[0].Id3, records[0].AccountName, records[0].ProductCode));
        using var scope = fixture.Scope();
        // Sent straight after the event, the command returns false.
        Assert.False(await scope.ServiceProvider.GetRequiredService<IMediatorHandler>().SendCommand(new ProcessTaskDocOneCommand("E507")));
    }

    [Fact]
    public async Task DocOne_access_log_events_store_one_log_per_document_on_the_document_api()
    {
        var bus = fixture.Services.GetRequiredService<IEventBus>();

        await bus.PublishAsync(new DocOneAccessLogDownloadIntegrationEvent("SingleDownload", "10.5.21.1", [5210001]));
        await bus.PublishAsync(new DocOneAccessLogGetFileInfoListIntegrationEvent("GetFileInfoList", "10.5.21.2", [5210002, 5210003]));
        await bus.PublishAsync(new DocOneAccessLogGetPdfFileIntegrationEvent("GetPdfFile", "10.5.21.3", [5210004]));

        var logs = fixture.Server<ToneServer>().AccessLogs.Where(it => it.IpAddress.StartsWith("10.5.21.")).ToList();
        Assert.Equal(
            new[] { (5210001, "SingleDownload", "10.5.21.1"), (5210002, "GetFileInfoList", "10.5.21.2"), (5210003, "GetFileInfoList", "10.5.21.2"), (5210004, "GetPdfFile", "10.5.21.3") },
            logs.Select(it => (it.DocId, it.Action, it.IpAddress)));
        // Access dates are stamped with the zoned clock at publish time.
        Assert.All(logs, it => Assert.InRange(it.DateAccess, ZonedDateTimeHelper.Now.AddMinutes(-1), ZonedDateTimeHelper.Now));
    }

    /// <summary>
    /// The DocOne store named by the ConfigType.DocOne configuration.
    /// </summary>
    private async Task<string> StoreAsync()
    {
        // The store path is read back through the repository, so the tests use the value the
        // program resolves.
        await fixture.SeedAsync(new Config { Id = ConfigType.DocOne, Value = fixture.Configuration["AppSettings:DocOnePath"] });
        using var scope = fixture.Scope();
        return await scope.ServiceProvider.GetRequiredService<IConfigurationRepository>().GetValueByIdAsync(ConfigType.DocOne);
    }

    /// <summary>
    /// A document of an active DocOne company, created a minute ago and issued on 2026-03-01, with
    /// its PDF and XML written where the program's output helper says.
    /// </summary>
    private async Task<JobTaskDetail> DocumentAsync(string companyCode, string productCode, int workingFlag, string etaxNo, string documentNo, int statusId, string pdfNameFormat = null)
    {
        // BasePath is the output folder that GetPdfFile and GetXmlFile build paths under.
        var company = new Company { CompanyCode = companyCode, IsActive = true, IsDocOne = true, BasePath = fixture.Folder("output-" + companyCode) };
        var product = new Product { CompanyCode = companyCode, ProductCode = productCode, TemplateNo = "T1", IsActive = true, WorkingFlag = workingFlag, PdfNameFormat = pdfNameFormat };
        // DateCreated comes from the program's IDateTimeService, so it follows the clock the
        // services use.
        var detail = new JobTaskDetail
        {
            EtaxNo = etaxNo, DocumentNo = documentNo, DocumentType = "INV", CompanyCode = companyCode, ProductCode = productCode, TemplateNo = "T1", BuyerName = "Buyer " + documentNo,
            StatusId = statusId, DateCreated = fixture.Services.GetRequiredService<IDateTimeService>().Now.AddMinutes(-1), DateDocument = new DateTime(2026, 3, 1)
        };
        await fixture.SeedAsync(company, product, detail);
        var settings = fixture.Services.GetRequiredService<IOptions<AppSettings>>().Value;
        Write(settings.GetPdfFile(company, product, detail), "PDF of " + documentNo);
        Write(settings.GetXmlFile(company, product, detail), $"<{documentNo}/>");
        return detail;
    }

    private static void Write(string path, string content)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, content);
    }
}
