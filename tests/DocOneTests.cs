using System.Globalization;
using System.IO.Compression;
using System.Text;
using Microsoft.Extensions.DependencyInjection;
using StandIns;
using valdaRia.Core.Domain.Extensions;
using valdaRia.Delivery.Domain.Interfaces;
using valdaRia.Delivery.Domain.ViewModels;
using valdaRia.Delivery.Domain.ViewModels.FileManagements;
using valdaRia.Domain.Core.Interfaces;
using valdaRia.Domain.Core.Models;
using Xunit;

namespace valdaRia.Delivery.Tests;

[Collection("Delivery")]
public class DocOneTests(DeliveryFixture fixture)
{
    /// <summary>
    /// The key the tests expect to be accepted for product P501 of C000501; "unknown" is expected
    /// to be refused.
    /// </summary>
    private const string ApiKey = "docone-key-501";
    /// <summary>
    /// The PDF type folder of E-Invoice for 5 March 2026. With '/' replaced by '\' it is the
    /// FilterPath the service returns for its files.
    /// </summary>
    private const string PdfFolder = "/E-Invoice/2026/03/05/PDF/";

    [Fact]
    public async Task R2_download_streams_one_file_as_it_is_and_zips_several()
    {
        await fixture.SeedAsync(new Company { CompanyCode = "C000009" });
        var folder = Directory.CreateDirectory(Path.Combine(fixture.Root, "r2", "outbox", "C000009", "OutBox", "Daily", "20260305", "PDF")).FullName;
        await File.WriteAllTextAsync(Path.Combine(folder, "INV1.pdf"), "first");
        await File.WriteAllTextAsync(Path.Combine(folder, "INV2.pdf"), "second");
        using var scope = fixture.Scope();
        var docOne = scope.ServiceProvider.GetRequiredService<IDocOneService>();
        FileManagerDirectoryContent Item(string name) => new() { Name = name, Type = ".pdf", DateCreated = new DateTime(2026, 3, 5) };

        var single = await docOne.CloudFlareR2Download("C000009", new FileManagerDirectoryContent { Data = [Item("INV1.pdf")] });
        Assert.Equal("INV1.pdf", single.FileDownloadName);
        Assert.Equal("first", System.Text.Encoding.UTF8.GetString(await DeliveryFixture.ReadAsync(single)));

        // INV3.pdf has no file, yet the download succeeds. The zip holds only the two existing
        // files, in request order.
        var several = await docOne.CloudFlareR2Download("C000009", new FileManagerDirectoryContent { Data = [Item("INV1.pdf"), Item("INV2.pdf"), Item("INV3.pdf")] });
        using var zip = new ZipArchive(new MemoryStream(await DeliveryFixture.ReadAsync(several)));
        Assert.Equal(new[] { "INV1.pdf", "INV2.pdf" }, zip.Entries.Select(it => it.FullName));
        Assert.EndsWith(".zip", several.FileDownloadName);
    }

    /// <summary>
    /// Each case tries to leave the day folder: a parent reference in the name, a bare "..", or a
    /// backslash in the type. Each must be refused with ArgumentException.
    /// </summary>
    [Theory]
    [InlineData("../INV1.pdf", ".pdf")]
    [InlineData("..", ".pdf")]
    [InlineData("INV1.pdf", ".p\\df")]
    public async Task R2_download_refuses_names_that_are_not_a_single_path_segment(string name, string type)
    {
        await fixture.SeedAsync(new Company { CompanyCode = "C000009" });
        using var scope = fixture.Scope();

        await Assert.ThrowsAsync<ArgumentException>(() => scope.ServiceProvider.GetRequiredService<IDocOneService>()
            .CloudFlareR2Download("C000009", new FileManagerDirectoryContent { Data = [new() { Name = name, Type = type }] }));
    }

    [Fact]
    public async Task Read_walks_from_the_root_to_the_files_of_a_type_folder()
    {
        using var scope = await ArchiveAsync();

        // Names are sorted and joined, so the check does not depend on listing order.
        async Task<string> Names(string path) => string.Join(",", (await ReadAsync(scope, path)).Files.Select(it => it.Name).Order());

        Assert.Equal("DocOne", (await ReadAsync(scope, "/")).CWD.Name);
        // Only the sections U501 is authorized for appear at the root.
        Assert.Equal("E-Invoice,E-Receipt", await Names("/"));
        Assert.Equal("2026", await Names("/E-Invoice/"));
        // Months come from the P501 records dated 2026-03-05 and 2026-04-10.
        Assert.Equal("03,04", await Names("/E-Invoice/2026/"));
        Assert.Equal("05", await Names("/E-Invoice/2026/03/"));
        Assert.Equal("PDF,XML", await Names("/E-Invoice/2026/03/05/"));
        var file = Assert.Single((await ReadAsync(scope, PdfFolder)).Files);
        // Id is the record's DocId as text, Size is the record's Id3 text, and FilterPath uses
        // backslashes.
        Assert.Equal(("INV_A1.pdf", "5010001", "1024", true, @"\E-Invoice\2026\03\05\PDF\"), (file.Name, file.Id, file.Size, file.IsFile, file.FilterPath));
    }

    /// <summary>
    /// E-Payroll is not among U501's sections, and the E-Invoice dates have no records. Every case
    /// must give a null CWD and an empty, non-null file list.
    /// </summary>
    [Theory]
    [InlineData("/E-Payroll/")]
    [InlineData("/E-Payroll/2026/")]
    [InlineData("/E-Payroll/2026/03/")]
    [InlineData("/E-Payroll/2026/03/05/")]
    [InlineData("/E-Payroll/2026/03/05/PDF/")]
    [InlineData("/E-Invoice/2025/")]
    [InlineData("/E-Invoice/2026/05/")]
    [InlineData("/E-Invoice/2026/03/06/")]
    public async Task Read_shows_nothing_for_an_unauthorized_section_or_a_date_without_documents(string path)
    {
        using var scope = await ArchiveAsync();

        var response = await ReadAsync(scope, path);

        Assert.Null(response.CWD);
        Assert.Empty(response.Files);
    }

    [Fact]
    public async Task Details_give_a_file_a_folder_summed_from_its_records_and_several_files_located_in_their_folder_or_various_folders()
    {
        using var scope = await ArchiveAsync();
        var (docOne, user) = Services(scope);

        // A file's 1024 bytes are shown as "1 KB", and Location is FilterPath plus name.
        var file = (await docOne.Details(new() { Path = PdfFolder, Names = ["INV_A1.pdf"], Data = [Item("INV_A1.pdf", 1024)] }, user)).Details;
        Assert.Equal(("INV_A1.pdf", "1 KB", @"\E-Invoice\2026\03\05\PDF\INV_A1.pdf", false), (file.Name, file.Size, file.Location, file.MultipleFiles));
        // The folder's size comes from the P501 records, not from disk: 1024 + 512 + 2048 + 512 =
        // 4096, shown as "4 KB". This count includes INV_A3.pdf, which has no file.
        var folder = (await docOne.Details(new() { Path = "/E-Invoice/", Names = ["2026"], Data = [new() { Name = "2026" }] }, user)).Details;
        Assert.Equal(("2026", "4 KB"), (folder.Name, folder.Size));
        // The sizes come from the Data items, so the absent INV_A9.pdf still counts: 1024 + 512 =
        // 1536 gives "1.5 KB". In one folder, Location is the request path without its trailing
        // slash.
        var several = (await docOne.Details(new() { Path = PdfFolder, Names = ["INV_A1.pdf", "INV_A9.pdf"], Data = [Item("INV_A1.pdf", 1024), Item("INV_A9.pdf", 512)] }, user)).Details;
        Assert.Equal(("INV_A1.pdf, INV_A9.pdf", "1.5 KB", "/E-Invoice/2026/03/05/PDF", true), (several.Name, several.Size, several.Location, several.MultipleFiles));
        // Both items share one FilterPath, so "Various Folders" follows from the different
        // sub-folders in Names. The 2 KB total uses the Data sizes (1024 + 1024), not A1.xml's
        // 512-byte record.
        var various = (await docOne.Details(new() { Path = "/E-Invoice/2026/03/05/", Names = ["PDF/INV_A1.pdf", "XML/A1.xml"], Data = [Item("INV_A1.pdf", 1024), Item("A1.xml", 1024)] }, user)).Details;
        Assert.Equal(("INV_A1.pdf, A1.xml", "2 KB", "Various Folders"), (various.Name, various.Size, various.Location));
    }

    [Fact]
    public async Task Search_finds_the_matching_files_of_every_authorized_section_in_their_folders()
    {
        using var scope = await ArchiveAsync();
        var (docOne, user) = Services(scope);

        // The wildcard search from the root matches only the two E-Invoice records of 03-05, each
        // reported in its own type folder.
        var found = await docOne.Search(new() { Path = "/", SearchString = "*A1*", Data = [new()] }, user);

        Assert.Equal(new[] { ("INV_A1.pdf", PdfFolder.Replace('/', '\\')), ("A1.xml", @"\E-Invoice\2026\03\05\XML\") }, found.Files.Select(it => (it.Name, it.FilterPath)));
    }

    [Fact]
    public async Task Download_streams_one_file_zips_several_files_and_folders_and_logs_each_document()
    {
        using var scope = await ArchiveAsync();
        var (docOne, user) = Services(scope);

        var single = await docOne.Download(PdfFolder, ["INV_A1.pdf"], user, "10.5.7.1", Selected("5010001", "INV_A1.pdf"));
        Assert.Equal(("INV_A1.pdf", "first pdf"), (single.FileDownloadName, Encoding.UTF8.GetString(await DeliveryFixture.ReadAsync(single))));
        // An unknown DocId gives null, and no access log is written for that download's IP.
        Assert.Null(await docOne.Download(PdfFolder, ["INV_A1.pdf"], user, "10.5.7.4", Selected("5019999", "INV_A1.pdf")));
        var several = await docOne.Download(PdfFolder, ["INV_A1.pdf", "A1.xml"], user, "10.5.7.2", Selected("5010001", "INV_A1.pdf"), Selected("5010002", "A1.xml"));
        Assert.Equal(new[] { ("INV_A1.pdf", "first pdf"), ("A1.xml", "<a1/>") }, await EntriesAsync(several));
        // A folder download zips every file of the day, under the folder's name plus ".zip".
        var folder = await docOne.Download("/E-Invoice/2026/03/", ["05"], user, "10.5.7.3", new FileManagerDirectoryContent { Name = "05", FilterPath = @"\E-Invoice\2026\03\" });
        Assert.Equal("05.zip", folder.FileDownloadName);
        Assert.Equal(new[] { ("INV_A1.pdf", "first pdf"), ("A1.xml", "<a1/>") }, await EntriesAsync(folder));

        // One log entry is written per document per download. A single file is logged as
        // SingleDownload, and each file of a zip or folder as MultipleDownload, in download order.
        Assert.Equal(
            new[] { (5010001, "SingleDownload", "10.5.7.1"), (5010001, "MultipleDownload", "10.5.7.2"), (5010002, "MultipleDownload", "10.5.7.2"), (5010001, "MultipleDownload", "10.5.7.3"), (5010002, "MultipleDownload", "10.5.7.3") },
            fixture.Server<ToneServer>().AccessLogs.Where(it => it.IpAddress.StartsWith("10.5.7.")).Select(it => (it.DocId, it.Action, it.IpAddress)));
    }

    [Fact]
    public async Task Folders_download_as_Read_lists_them_with_the_files_of_their_own_dates()
    {
        using var scope = await ArchiveAsync();
        var (docOne, user) = Services(scope);
        // th-TH uses the Thai Buddhist calendar by default. Under it, the downloads must still
        // contain the files listed under the Gregorian year folders.
        CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("th-TH");
        // Downloads the item exactly as Read lists it under the path, and returns the zip's entry
        // names.
        async Task<string[]> DownloadAsync(string path, string name) =>
            (await EntriesAsync(await docOne.Download(path, [name], user, "10.5.8.1", (await ReadAsync(scope, path)).Files.Single(it => it.Name == name)))).Select(it => it.Item1).ToArray();

        // The year folder holds the March and April files. INV_A3.pdf has no file on disk and so
        // does not appear.
        Assert.Equal(new[] { "INV_A1.pdf", "A1.xml", "INV_A2.pdf" }, await DownloadAsync("/E-Invoice/", "2026"));
        Assert.Equal(new[] { "INV_A1.pdf", "A1.xml" }, await DownloadAsync("/E-Invoice/2026/", "03"));
        // RCT_B2.xml is issued on 03-04 but belongs to the 03-05 cycle, and March still shows only
        // day 05.
        Assert.Equal("05", Assert.Single((await ReadAsync(scope, "/E-Receipt/2026/03/")).Files).Name);
        // A type folder's download holds exactly the names Read lists for it.
        Assert.Equal((await ReadAsync(scope, "/E-Receipt/2026/03/05/XML/")).Files.Select(it => it.Name), await DownloadAsync("/E-Receipt/2026/03/05/", "XML"));
    }

    [Fact]
    public async Task Copy_create_delete_move_and_rename_are_not_offered()
    {
        using var scope = await ArchiveAsync();
        var (docOne, user) = Services(scope);

        // Each of the five operations answers with all parts null for any request, and throws
        // ArgumentNullException for a null one.
        foreach (var operation in new Func<FileManagerDirectoryContent, ISystemUser, Task<FileManagerResponse>>[] { docOne.Copy, docOne.Create, docOne.Delete, docOne.Move, docOne.Rename })
        {
            var response = await operation(new FileManagerDirectoryContent(), user);
            Assert.Equal((null, null, null), (response.CWD, response.Files, response.Details));
            await Assert.ThrowsAsync<ArgumentNullException>(() => operation(null, user));
        }
    }

    [Fact]
    public async Task Keys_serve_file_infos_and_files_and_records_are_found_by_id_and_by_job_task_detail()
    {
        using var scope = await ArchiveAsync();
        var docOne = Services(scope).DocOne;

        // The key, product and cycle pick the two P501 records of 03-05. AccountName and DateIssue
        // come from those records.
        var list = await docOne.GetFileInfoList(new GetFileInfoListModel { ApiKey = ApiKey, ProductCode = "P501", DateCycle = "2026-03-05" });
        Assert.True(list.IsSuccess);
        Assert.Equal(new[] { (5010001, "INV_A1.pdf", "Buyer 5010001"), (5010002, "A1.xml", "Buyer 5010002") }, list.FileList.Select(it => (it.FileId, it.FileName, it.AccountName)));
        Assert.All(list.FileList, it => Assert.Equal(new DateTime(2026, 3, 5), it.DateIssue));
        var file = await docOne.GetFile(new GetFileModel { ApiKey = ApiKey, FileId = 5010001 });
        Assert.Equal((true, "first pdf"), (file.IsSuccess, Encoding.UTF8.GetString(file.Stream)));
        // The customer key is encrypted with the company's HashKey and given with the company's
        // SubDomain. With the C000501 plain text it opens DocId 5010001's file.
        var byCustomerKey = await docOne.GetFileByCustomerKey("docone501", "C000501ABCDEF5010001".EncryptString("hash-501"));
        Assert.Equal((true, "first pdf"), (byCustomerKey.IsSuccess, Encoding.UTF8.GetString(byCustomerKey.Stream)));
        // The same DocId looked up for C000502 gives RecordNotExists, so the lookup is limited to
        // the given company.
        var found = await docOne.GetDocOneFileInfoById(5010001, "C000501");
        Assert.Equal((true, "DocOneFileFound", "INV_A1.pdf"), (found.IsSuccess, found.Message, found.DocOneFile.FileName));
        // The record is found from the document type, number and date: INV, A1 and 2026-03-05 lead
        // to INV_A1.pdf.
        var stored = await docOne.GetDocOneFileAsync(new JobTaskDetail { DocumentType = "INV", DocumentNo = "A1", DateDocument = new DateTime(2026, 3, 5) }, "{{Name}}", "C000501");
        Assert.Equal(5010001, stored.DocId);
    }

    [Fact]
    public async Task Keys_answer_unauthorized_not_found_and_file_not_found_also_for_another_companys_customer_key()
    {
        using var scope = await ArchiveAsync();
        var docOne = Services(scope).DocOne;

        Assert.Equal("Unauthorized", (await docOne.GetFileInfoList(new() { ApiKey = "unknown" })).Message);
        // The key is accepted, but product P599 has no records.
        Assert.Equal("Not Found", (await docOne.GetFileInfoList(new() { ApiKey = ApiKey, ProductCode = "P599" })).Message);
        Assert.Equal("Unauthorized", (await docOne.GetFile(new() { ApiKey = "unknown", FileId = 5010001 })).Message);
        Assert.Equal("Not Found", (await docOne.GetFile(new() { ApiKey = ApiKey, FileId = 5019999 })).Message);
        // Record 5010004 exists, but Record wrote no file for it (null content), hence "File Not
        // Found" rather than "Not Found".
        var missing = await docOne.GetFile(new() { ApiKey = ApiKey, FileId = 5010004 });
        Assert.Equal((false, "File Not Found"), (missing.IsSuccess, missing.Message));
        // The plain text names C000502, but the key is given under docone501 with hash-501, and
        // that mismatch is refused.
        var otherCompany = await docOne.GetFileByCustomerKey("docone501", "C000502ABCDEF5010001".EncryptString("hash-501"));
        Assert.Equal((false, "Unauthorized"), (otherCompany.IsSuccess, otherCompany.Message));
        // Under C000502's own subdomain and hash the key is accepted, but that company has no
        // record 5010001.
        Assert.Equal("Not Found", (await docOne.GetFileByCustomerKey("docone502", "C000502ABCDEF5010001".EncryptString("hash-502"))).Message);
        Assert.Equal("RecordNotExists", (await docOne.GetDocOneFileInfoById(5010001, "C000502")).Message);
    }

    /// <summary>
    /// Company C000501 whose user U501 may see two sections, and its DocOne records on the
    /// document API with their files in the DocOne folder (INV_A3.pdf has none; RCT_B2.xml, issued
    /// on 03-04, is of the 03-05 cycle).
    /// </summary>
    private async Task<IServiceScope> ArchiveAsync()
    {
        // SeedAsync skips keys already stored, so every test can call ArchiveAsync.
        await fixture.SeedAsync(
            new Company { CompanyCode = "C000501", DateCreated = new DateTime(2025, 1, 1), SubDomain = "docone501", HashKey = "hash-501" },
            new Company { CompanyCode = "C000502", SubDomain = "docone502", HashKey = "hash-502" },
            new UserAuthorization { UserId = "U501", SectionName = "E-Invoice", ProductCode = "P501" },
            new UserAuthorization { UserId = "U501", SectionName = "E-Receipt", ProductCode = "P502" });
        var files = fixture.Server<ToneServer>().Files;
        // The ToneServer file list is shared across tests, so checking for the first DocId adds
        // the six records only once.
        if (!files.Any(it => it.DocId == 5010001))
        {
            files.AddRange([
                Record(5010001, "INV_A1.pdf", "2026-03-05", 1024, "P501", "first pdf"),
                Record(5010002, "A1.xml", "2026-03-05", 512, "P501", "<a1/>"),
                Record(5010003, "INV_A2.pdf", "2026-04-10", 2048, "P501", "second pdf"),
                Record(5010004, "INV_A3.pdf", "2026-04-10", 512, "P501", null),
                Record(5010005, "RCT_B1.pdf", "2026-03-05", 100, "P502", "receipt"),
                Record(5010006, "RCT_B2.xml", "2026-03-04", 200, "P502", "<b2/>", new DateTime(2026, 3, 5))]);
        }
        // U501's two authorizations decide which sections this scope sees.
        return fixture.Scope("C000501", "U501");
    }

    /// <summary>
    /// Writes the content to DocOnePath/C000501/yyyyMMdd/EXT, with the issue date and the
    /// upper-cased extension; A1.xml goes to C000501/20260305/XML/A1.xml. Null content writes no
    /// file. DateCycle defaults to the issue date.
    /// </summary>
    private ToneServer.DocOneFile Record(int docId, string fileName, string issueDate, int size, string productCode, string content, DateTime? cycle = null)
    {
        var date = DateTime.Parse(issueDate);
        if (content != null)
        {
            var folder = Path.Combine(fixture.Configuration["AppSettings:DocOnePath"], "C000501", date.ToString("yyyyMMdd"), Path.GetExtension(fileName).TrimStart('.').ToUpper());
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(folder).FullName, fileName), content);
        }
        // Id1 carries the issue date text and Id3 the size text, which Read reports as the file's
        // Size.
        return new ToneServer.DocOneFile { DocId = docId, FileName = fileName, Id1 = issueDate, Id3 = size.ToString(), DateCycle = cycle ?? date, DateCreated = date, CustomerCode = "C000501", ProductCode = productCode, AccountName = $"Buyer {docId}" };
    }

    private static (IDocOneService DocOne, ISystemUser User) Services(IServiceScope scope) =>
        (scope.ServiceProvider.GetRequiredService<IDocOneService>(), scope.ServiceProvider.GetRequiredService<ISystemUser>());

    private static Task<FileManagerResponse> ReadAsync(IServiceScope scope, string path) => Services(scope).DocOne.Read(new() { Path = path }, Services(scope).User);

    /// <summary>
    /// Every item gets the 03-05 PDF FilterPath, whatever its type.
    /// </summary>
    private static FileManagerDirectoryContent Item(string name, int size) => new() { Name = name, IsFile = true, Size = size.ToString(), FilterPath = @"\E-Invoice\2026\03\05\PDF\" };

    /// <summary>
    /// Id is the DocId as text, which Download matches against the records.
    /// </summary>
    private static FileManagerDirectoryContent Selected(string id, string name) => new() { Id = id, Name = name, IsFile = true };

    /// <summary>
    /// The name and text of each entry of a zip download.
    /// </summary>
    internal static async Task<(string, string)[]> EntriesAsync(PushStreamResult result)
    {
        using var zip = new ZipArchive(new MemoryStream(await DeliveryFixture.ReadAsync(result)));
        // Entries are read in archive order, so callers compare them in the order the download
        // wrote them.
        return zip.Entries.Select(it => (it.FullName, new StreamReader(it.Open()).ReadToEnd())).ToArray();
    }
}
