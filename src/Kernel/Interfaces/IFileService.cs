/*
 * Asynchronous file access by path: existence, whole-file bytes, a file listing, or copying into a
 * stream.
 */
namespace valdaRia.Domain.Core.Interfaces;

public interface IFileService
{
    Task<bool> ExistsAsync(string path);

    Task<byte[]> ReadAllBytesAsync(string path);

    Task<List<string>> GetFilesAsync(string path);

    Task CopyToStreamAsync(string path, Stream destination);
}
