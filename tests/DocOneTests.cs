using System.IO.Compression;
using Microsoft.Extensions.DependencyInjection;
using valdaRia.Delivery.Domain.Interfaces;
using valdaRia.Delivery.Domain.ViewModels.FileManagements;
using valdaRia.Domain.Core.Models;
using Xunit;

namespace valdaRia.Delivery.Tests;

[Collection("Delivery")]
public class DocOneTests(DeliveryFixture fixture)
{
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

        var several = await docOne.CloudFlareR2Download("C000009", new FileManagerDirectoryContent { Data = [Item("INV1.pdf"), Item("INV2.pdf"), Item("INV3.pdf")] });
        using var zip = new ZipArchive(new MemoryStream(await DeliveryFixture.ReadAsync(several)));
        Assert.Equal(new[] { "INV1.pdf", "INV2.pdf" }, zip.Entries.Select(it => it.FullName));
        Assert.EndsWith(".zip", several.FileDownloadName);
    }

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
}
