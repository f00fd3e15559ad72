namespace valdaRia.Core.Domain.Interfaces;

public class StorageFileContent
{
    /// <summary>
    /// Holds the file name only, without folders.
    /// </summary>
    public string Name { get; set; }
    public MemoryStream Content { get; set; }
}
