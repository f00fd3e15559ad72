namespace valdaRia.Core.Domain.Interfaces;

public interface IStorageProvider
{
    /// <summary>
    /// Paths are relative to the provider's own root folder.
    /// </summary>
    Task<List<StorageFileContent>> GetFileStreams(string[] paths);
}
