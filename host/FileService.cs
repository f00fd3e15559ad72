using valdaRia.Domain.Core.Interfaces;

namespace valdaRia.Delivery.Host;

/// <summary>
/// Files on the local file system. GetFilesAsync gives the full paths of a folder's files.
/// </summary>
public class FileService : IFileService
{
    public Task<bool> ExistsAsync(string path) => Task.FromResult(File.Exists(path) || Directory.Exists(path));

    public Task<byte[]> ReadAllBytesAsync(string path) => File.ReadAllBytesAsync(path);

    public Task<List<string>> GetFilesAsync(string path) => Task.FromResult(Directory.GetFiles(path).OrderBy(it => it).ToList());

    public async Task CopyToStreamAsync(string path, Stream destination)
    {
        await using var file = File.OpenRead(path);
        await file.CopyToAsync(destination);
    }
}
