/*
 * Names one file by integer id together with an API key.
 */
namespace valdaRia.Delivery.Domain.ViewModels.FileManagements;

public class GetFileModel
{
    public string ApiKey { get; set; }
    public int FileId { get; set; }
}
