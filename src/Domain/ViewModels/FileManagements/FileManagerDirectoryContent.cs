/*
 * Describes one file-manager entry and its request fields: identity, path, names, size as text,
 * file and child flags, filter and search text, dates and raw Buffer bytes; Data holds entries of
 * this same type, so the shape can nest as a tree.
 */
namespace valdaRia.Delivery.Domain.ViewModels.FileManagements;

public class FileManagerDirectoryContent
{
    public string Id { get; set; }
    public string Name { get; set; }
    public string Path { get; set; }
    public string[] Names { get; set; }
    public FileManagerDirectoryContent[] Data { get; set; }
    public string Size { get; set; }
    public bool IsFile { get; set; }
    public bool HasChild { get; set; }
    public string Type { get; set; }
    public string FilterPath { get; set; }
    public string SearchString { get; set; }
    public DateTime DateCreated { get; set; }
    public DateTime DateModified { get; set; }
    public byte[] Buffer { get; set; }
}
