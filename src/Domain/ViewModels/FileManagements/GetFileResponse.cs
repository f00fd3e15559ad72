/*
 * Returns a file's raw bytes with a success flag and message.
 */
namespace valdaRia.Delivery.Domain.ViewModels.FileManagements;

public class GetFileResponse
{
    public bool IsSuccess { get; set; }
    public string Message { get; set; }
    public byte[] Stream { get; set; }
}
