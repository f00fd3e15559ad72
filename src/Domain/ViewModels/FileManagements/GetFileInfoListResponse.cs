/*
 * Returns a list of DocOneFileModel entries with a success flag and message.
 */
namespace valdaRia.Delivery.Domain.ViewModels.FileManagements;

public class GetFileInfoListResponse
{
    public bool IsSuccess { get; set; }
    public string Message { get; set; }
    public List<DocOneFileModel> FileList { get; set; }
}
