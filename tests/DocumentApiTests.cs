/*
 * Tests IETaxGoToneService's two file lookups, GetDocOneFileIssueDate and DocFileFilter, against
 * rows seeded into the local database and files registered on the fixture's ToneServer. A company
 * with the search features is answered from its job tasks and task details. A company without them
 * is answered by the document API's own filtering.
 */
using Microsoft.Extensions.DependencyInjection;
using StandIns;
using valdaRia.Core.Domain.Models;
using valdaRia.Core.Domain.ViewModels.ValdaRiaTone;
using valdaRia.Delivery.Domain.Interfaces;
using valdaRia.Domain.Core.Enums;
using valdaRia.Domain.Core.Models;
using Xunit;

namespace valdaRia.Delivery.Tests;

[Collection("Delivery")]
public class DocumentApiTests(DeliveryFixture fixture)
{
    [Fact]
    public async Task Companies_with_search_features_read_issue_dates_and_rd_status_searches_from_the_local_database()
    {
        // Of the three job tasks only E20A is on 2026-03-05 with status 1; E20B differs by status
        // and E20C lies in April, so the March issue-date lookup expects that one date alone. DOC2
        // refers to REF1 and DOC3 carries an RD status.
        await fixture.SeedAsync(
            new Company { CompanyCode = "C000020", EnabledFeatures = EnabledFeatures.SearchDocSubmitFilesRdStatus },
            new JobTask { EtaxNo = "E20A", CompanyCode = "C000020", ProductCode = "P1", StatusId = 1, DateCycle = new DateTime(2026, 3, 5) },
            new JobTask { EtaxNo = "E20B", CompanyCode = "C000020", ProductCode = "P1", StatusId = 9990, DateCycle = new DateTime(2026, 3, 6) },
            new JobTask { EtaxNo = "E20C", CompanyCode = "C000020", ProductCode = "P1", StatusId = 1, DateCycle = new DateTime(2026, 4, 1) },
            Detail("DOC1", null, null), Detail("REF1", null, null), Detail("DOC2", "REF1", null), Detail("DOC3", null, 4009));
        var tone = fixture.Server<ToneServer>();
        tone.Files.AddRange(new[] { (2001, "DOC1.xml"), (2002, "REF1.xml"), (2003, "DOC3.xml"), (2004, "388_DOC1.pdf") }
            .Select(it => new ToneServer.DocOneFile { DocId = it.Item1, FileName = it.Item2, CustomerCode = "C000020", ProductCode = "P1", Id1 = "2026-03-05" }));
        using var scope = fixture.Scope();
        var api = scope.ServiceProvider.GetRequiredService<IETaxGoToneService>();

        // Passing the plain SearchDocSubmitFiles feature still answers from the seeded job tasks.
        Assert.Equal(new[] { new DateTime(2026, 3, 5) }, await api.GetDocOneFileIssueDate("C000020", "P1", "2026-03", EnabledFeatures.SearchDocSubmitFiles));

        var files = await api.DocFileFilter(new SearchDocFileDto { CompanyCode = "C000020", ProductCode = "P1", IssueDate = "2026-03", Extension = ".xml" });
        // DOC2 has no file of its own but comes back as DOC2.XML with REF1's DocId 2002. DOC3 is
        // dropped although its xml is registered, and the pdf is left out by the .xml extension.
        Assert.Equal(new[] { ("DOC1.xml", 2001), ("DOC2.XML", 2002), ("REF1.xml", 2002) }, files.Select(it => (it.FileName, it.DocId)).OrderBy(it => it.FileName));
        // An empty Extension still lists the DOC2 entry taken from its reference.
        var anyType = await api.DocFileFilter(new SearchDocFileDto { CompanyCode = "C000020", ProductCode = "P1", IssueDate = "2026-03", Extension = "" });
        Assert.Contains(("DOC2.XML", 2002), anyType.Select(it => (it.FileName, it.DocId)));

        // Pointing the service at a path the server does not answer makes DocFileFilter return
        // null rather than throw.
        await using var unreachable = fixture.BuildProvider(services => services.Configure<UrlsConfig>(urls => urls.ValdaRiaTOne = fixture.ServersAddress + "/nowhere/"));
        using var unreachableScope = unreachable.CreateScope();
        Assert.Null(await unreachableScope.ServiceProvider.GetRequiredService<IETaxGoToneService>().DocFileFilter(new SearchDocFileDto { CompanyCode = "C000020", ProductCode = "P1", IssueDate = "2026-03" }));
    }

    [Fact]
    public async Task Companies_without_search_features_filter_files_on_the_document_api()
    {
        await fixture.SeedAsync(new Company { CompanyCode = "C000021" });
        fixture.Server<ToneServer>().Files.Add(new ToneServer.DocOneFile { DocId = 2101, FileName = "388_INV9.pdf", CustomerCode = "C000021", ProductCode = "P1", Id1 = "2026-03-05", DateCycle = new DateTime(2026, 3, 5) });
        using var scope = fixture.Scope();
        var api = scope.ServiceProvider.GetRequiredService<IETaxGoToneService>();

        // Search accepts wildcards, and DateCycle 2026-03 matches the file's cycle while 2025
        // matches nothing.
        Assert.Equal(2101, Assert.Single(await api.DocFileFilter(new SearchDocFileDto { CompanyCode = "C000021", Search = "*INV9*", DateCycle = "2026-03" })).DocId);
        Assert.Empty(await api.DocFileFilter(new SearchDocFileDto { CompanyCode = "C000021", Search = "INV9", DateCycle = "2025" }));
        // Without features, the issue-date lookup takes a year and returns the file's date.
        Assert.Equal(new[] { new DateTime(2026, 3, 5) }, await api.GetDocOneFileIssueDate("C000021", "P1", "2026"));
    }

    /// <summary>
    /// Every detail belongs to job task E20A and was created on 2026-03-05, its cycle day.
    /// </summary>
    private static JobTaskDetail Detail(string documentNo, string refDocumentNo, int? rdStatusId) => new()
    {
        EtaxNo = "E20A",
        DocumentNo = documentNo,
        DocumentType = "388",
        RefDocumentNo = refDocumentNo,
        RdstatusId = rdStatusId,
        StatusId = 1,
        DateCreated = new DateTime(2026, 3, 5, 9, 0, 0)
    };
}
