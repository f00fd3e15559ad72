/*
 * Bundles a current-folder entry in CWD, a list of file entries and one FileDetails.
 */
namespace valdaRia.Delivery.Domain.ViewModels.FileManagements;

public class FileManagerResponse
{
    public FileManagerDirectoryContent CWD { get; set; }
    public List<FileManagerDirectoryContent> Files { get; set; }
    public FileDetails Details { get; set; }
}
