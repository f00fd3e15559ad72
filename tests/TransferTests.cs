/*
 * Checks the two ways finished documents leave the service. Each document's XML is posted to the
 * tax authority server, with its RdstatusId set afterwards, and each PDF and XML is put on a
 * company's SFTP server. SeedJobAsync stores a job and writes its files where the settings place
 * them. Tests then publish an event or send a command, and read results from RdServer's uploads,
 * the SFTP remote folder and the details' RdstatusId.
 */
using EventBus.Abstractions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using StandIns;
using valdaRia.Core.Domain.Helpers;
using valdaRia.Core.Domain.Models;
using valdaRia.Delivery.Domain.Commands.EbXmls;
using valdaRia.Delivery.Domain.Commands.ExternalSftp;
using valdaRia.Delivery.Domain.Events;
using valdaRia.Delivery.Domain.IntegrationEvents;
using valdaRia.Delivery.Domain.Models.Constants;
using valdaRia.Domain.Core.Bus;
using valdaRia.Domain.Core.Models;
using Xunit;

namespace valdaRia.Delivery.Tests;

[Collection("Delivery")]
public class TransferTests(DeliveryFixture fixture)
{
    /// <summary>
    /// Every company sent to the tax authority here uses this tax id, and Uploads filters on it, so
    /// uploads from other tests stay out.
    /// </summary>
    private const string TaxId = "0105500000241";

    [Fact]
    public async Task Transfer_event_posts_each_document_xml_to_the_tax_authority_and_stores_the_rd_status()
    {
        await SeedJobAsync(RdCompany(), "ERD-241", "2411", "2412");

        await Bus.PublishAsync(new ProcessTaskTransferRdIntegrationEvent("ERD-241"));

        var uploads = Uploads("2411", "2412");
        Assert.Equal(new[] { ("2411", Xml("2411")), ("2412", Xml("2412")) }, uploads.Select(it => (it.DocumentNo, it.Xml)));
        Assert.All(uploads, it => Assert.StartsWith("RD", it.Reference));
        Assert.Equal(new int?[] { RdStatus.Sent, RdStatus.Sent }, await RdStatusesAsync("ERD-241"));
    }

    [Fact]
    public async Task Schedule_transfer_does_not_send_a_document_already_sent_again()
    {
        await SeedJobAsync(RdCompany(), "ERD-242", "2421", "2422");
        using (var scope = fixture.Scope())
        {
            // Marks document 2421 as already sent, found by job and document number, before the
            // schedule event runs.
            var db = scope.ServiceProvider.GetRequiredService<ValdaRiaDbContext>();
            (await db.JobTaskDetails.FindAsync("ERD-242", "2421"))!.RdstatusId = RdStatus.Sent;
            await db.SaveChangesAsync();
        }

        // The schedule transfer skips the document already at Sent and uploads only 2422, after
        // which both are at Sent.
        await Bus.PublishAsync(new ProcessTaskTransferRdScheduleIntegrationEvent("ERD-242"));

        Assert.Equal("2422", Assert.Single(Uploads("2421", "2422")).DocumentNo);
        Assert.Equal(new int?[] { RdStatus.Sent, RdStatus.Sent }, await RdStatusesAsync("ERD-242"));
    }

    [Fact]
    public async Task Custom_transfer_sends_only_the_named_documents()
    {
        await SeedJobAsync(RdCompany(), "ERD-243", "2431", "2432", "2433");

        // Only 2431 and 2433 are named, so 2432 is neither uploaded nor given an rd status.
        await Bus.PublishAsync(new ProcessTaskTransferRdCustomEvent("ERD-243", ["2431", "2433"]));

        Assert.Equal(new[] { "2431", "2433" }, Uploads("2431", "2432", "2433").Select(it => it.DocumentNo));
        Assert.Equal(new int?[] { RdStatus.Sent, null, RdStatus.Sent }, await RdStatusesAsync("ERD-243"));
    }

    [Fact]
    public async Task A_refused_upload_leaves_the_rd_status_unset_and_answers_false()
    {
        var company = RdCompany();
        var details = await SeedJobAsync(company, "ERD-244", "2441");
        // The stored XML is replaced with text that is not XML. The command answers false, records
        // no upload and leaves the status null.
        await File.WriteAllTextAsync(Settings.GetXmlFile(company, null, details[0]), "not an XML document");

        using var scope = fixture.Scope();
        Assert.False(await scope.ServiceProvider.GetRequiredService<IMediatorHandler>().SendCommand(new UploadEbXmlCommand("ERD-244", "2441")));

        Assert.Empty(Uploads("2441"));
        Assert.Equal(new int?[] { null }, await RdStatusesAsync("ERD-244"));
    }

    [Fact]
    public async Task Sftp_upload_event_puts_each_document_pdf_and_xml_on_the_company_server()
    {
        var company = SftpCompany("C000251");
        await SeedJobAsync(company, "ESF-251", "2511", "2512");

        await Bus.PublishAsync(new UploadExternalSftpIntegrationEvent("ESF-251"));

        // Files land under a folder named by the details' creation day in yyyyMMdd form: PDFs in
        // PDF as INV_ plus the document number, XML in XML under the document number. The list is
        // sorted, so PDFs come first.
        Assert.Equal(new[] { "20260305/PDF/INV_2511.pdf", "20260305/PDF/INV_2512.pdf", "20260305/XML/2511.xml", "20260305/XML/2512.xml" }, RemoteFiles(company));
        // The remote folder is a local directory, so the uploaded files are read back directly.
        Assert.Equal(Xml("2512"), await File.ReadAllTextAsync(Path.Combine(company.SftpRemoteFolder, "20260305", "XML", "2512.xml")));
        Assert.Equal("PDF 2511", await File.ReadAllTextAsync(Path.Combine(company.SftpRemoteFolder, "20260305", "PDF", "INV_2511.pdf")));
    }

    [Fact]
    public async Task Sftp_upload_sent_again_overwrites_the_files_in_the_folders_already_there()
    {
        var company = SftpCompany("C000252");
        var details = await SeedJobAsync(company, "ESF-252", "2521");
        using var scope = fixture.Scope();
        var bus = scope.ServiceProvider.GetRequiredService<IMediatorHandler>();
        // The first upload must succeed before the XML is rewritten, so the second one meets the
        // files and folders it left.
        Assert.True(await bus.SendCommand(new UploadExternalSftpCommand("ESF-252")));
        await File.WriteAllTextAsync(Settings.GetXmlFile(company, null, details[0]), "<TaxInvoice><ID>2521</ID><Revised /></TaxInvoice>");

        Assert.True(await bus.SendCommand(new UploadExternalSftpCommand("ESF-252")));

        // The second run replaces the XML in place: the file list is unchanged and the content is
        // the revised one.
        Assert.Equal(new[] { "20260305/PDF/INV_2521.pdf", "20260305/XML/2521.xml" }, RemoteFiles(company));
        Assert.Equal("<TaxInvoice><ID>2521</ID><Revised /></TaxInvoice>", await File.ReadAllTextAsync(Path.Combine(company.SftpRemoteFolder, "20260305", "XML", "2521.xml")));
    }

    [Fact]
    public async Task Only_finished_documents_go_to_the_tax_authority_and_the_sftp_server()
    {
        var company = SftpCompany("C000253");
        // Setting the tax id lets this SFTP company's uploads pass the Uploads filter.
        company.TaxId = TaxId;
        var details = await SeedJobAsync(company, "ESF-253", "2531", "2532", "2533", "2534");
        // Document 2532 loses its files and is set to status 500, and 2534 keeps its files but is
        // set to 9990. Only 2531 and 2533, still at 9999, are expected at either destination.
        File.Delete(Settings.GetPdfFile(company, null, details[1]));
        File.Delete(Settings.GetXmlFile(company, null, details[1]));
        using (var scope = fixture.Scope())
        {
            var db = scope.ServiceProvider.GetRequiredService<ValdaRiaDbContext>();
            (await db.JobTaskDetails.FindAsync("ESF-253", "2532"))!.StatusId = 500;
            (await db.JobTaskDetails.FindAsync("ESF-253", "2534"))!.StatusId = 9990;
            await db.SaveChangesAsync();
        }

        await Bus.PublishAsync(new ProcessTaskTransferRdIntegrationEvent("ESF-253"));
        await Bus.PublishAsync(new UploadExternalSftpIntegrationEvent("ESF-253"));

        Assert.Equal(new[] { "2531", "2533" }, Uploads("2531", "2532", "2533", "2534").Select(it => it.DocumentNo));
        Assert.Equal(new int?[] { RdStatus.Sent, null, RdStatus.Sent, null }, await RdStatusesAsync("ESF-253"));
        Assert.Equal(new[] { "20260305/PDF/INV_2531.pdf", "20260305/PDF/INV_2533.pdf", "20260305/XML/2531.xml", "20260305/XML/2533.xml" }, RemoteFiles(company));
    }

    [Fact]
    public async Task An_unknown_job_task_a_company_without_sftp_settings_and_an_unknown_document_answer_false()
    {
        await SeedJobAsync(RdCompany(), "ERD-245", "2451");
        using var scope = fixture.Scope();
        var bus = scope.ServiceProvider.GetRequiredService<IMediatorHandler>();

        // Three refusals: ESF-NONE has no job task, ERD-245's company has no SFTP settings, and
        // 2459 is not a document of ERD-245.
        Assert.False(await bus.SendCommand(new UploadExternalSftpCommand("ESF-NONE")));
        Assert.False(await bus.SendCommand(new UploadExternalSftpCommand("ERD-245")));
        Assert.False(await bus.SendCommand(new UploadEbXmlCommand("ERD-245", "2459")));
    }

    private IEventBus Bus => fixture.Services.GetRequiredService<IEventBus>();

    private AppSettings Settings => fixture.Services.GetRequiredService<IOptions<AppSettings>>().Value;

    private Company RdCompany() => new() { CompanyCode = "C000241", TaxId = TaxId, BasePath = fixture.Folder("output-C000241") };

    private Company SftpCompany(string companyCode)
    {
        // The fixture supplies the SFTP host, port, user and private key; only the base and remote
        // folders differ per company code.
        var (host, port, user, privateKey) = DeliveryFixture.Sftp();
        return new Company
        {
            CompanyCode = companyCode,
            BasePath = fixture.Folder("output-" + companyCode),
            SftpHost = host,
            SftpPort = port,
            SftpUserName = user,
            SftpPrivateKey = privateKey,
            SftpRemoteFolder = fixture.Folder("sftp-" + companyCode),
        };
    }

    private static string Xml(string documentNo) => $"<TaxInvoice><ID>{documentNo}</ID></TaxInvoice>";

    /// <summary>
    /// Stores the company, a job task of it and one detail per document created on 2026-03-05,
    /// and writes each document's PDF and XML where the job wrote them.
    /// </summary>
    private async Task<List<JobTaskDetail>> SeedJobAsync(Company company, string etaxNo, params string[] documentNos)
    {
        var details = documentNos.Select(documentNo => new JobTaskDetail
        {
            EtaxNo = etaxNo,
            DocumentNo = documentNo,
            DocumentType = "INV",
            CompanyCode = company.CompanyCode,
            ProductCode = "P1",
            TemplateNo = "T1",
            StatusId = 9999,
            DateCreated = new DateTime(2026, 3, 5, 9, 30, 0),
        }).ToList();
        await fixture.SeedAsync([company, new JobTask { EtaxNo = etaxNo, CompanyCode = company.CompanyCode, ProductCode = "P1" }, .. details]);
        foreach (var detail in details)
        {
            await WriteAsync(Settings.GetPdfFile(company, null, detail), "PDF " + detail.DocumentNo);
            await WriteAsync(Settings.GetXmlFile(company, null, detail), Xml(detail.DocumentNo));
        }
        return details;
    }

    private static async Task WriteAsync(string file, string text)
    {
        // File.WriteAllTextAsync does not create missing folders, so the document's folder is made
        // first.
        Directory.CreateDirectory(Path.GetDirectoryName(file)!);
        await File.WriteAllTextAsync(file, text);
    }

    private List<RdServer.Upload> Uploads(params string[] documentNos) =>
        fixture.Server<RdServer>().Uploads.Where(it => it.TaxId == TaxId && documentNos.Contains(it.DocumentNo)).OrderBy(it => it.DocumentNo).ToList();

    private static string[] RemoteFiles(Company company) =>
        Directory.GetFiles(company.SftpRemoteFolder, "*", SearchOption.AllDirectories).Select(it => Path.GetRelativePath(company.SftpRemoteFolder, it)).Order().ToArray();

    private async Task<int?[]> RdStatusesAsync(string etaxNo)
    {
        // A fresh scope gives a new context, so statuses are read from the database as the
        // handlers saved them, ordered by document number to match the seeded order.
        using var scope = fixture.Scope();
        return await scope.ServiceProvider.GetRequiredService<ValdaRiaDbContext>().JobTaskDetails
            .Where(it => it.EtaxNo == etaxNo).OrderBy(it => it.DocumentNo).Select(it => it.RdstatusId).ToArrayAsync();
    }
}
