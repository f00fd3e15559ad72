namespace valdaRia.Delivery.Domain.ViewModels.FileManagements;

/// <summary>
/// Describes one file-system entry: name, a file flag, size as text, modified and created dates,
/// location and a multiple-files flag.
/// </summary>
public class FileDetails
{
    public string Name { get; set; }
    public bool IsFile { get; set; }
    public string Size { get; set; }
    public DateTime Modified { get; set; }
    public DateTime Created { get; set; }
    public string Location { get; set; }
    public bool MultipleFiles { get; set; }
}
