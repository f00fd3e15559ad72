/*
 * Wraps one DocOneFile result with a success flag and message text.
 */
using valdaRia.Delivery.Domain.Models.TOne;

namespace valdaRia.Delivery.Domain.ViewModels.FileManagements;

public class DocOneFileInfoResponse
{
    public bool IsSuccess { get; set; }
    public string Message { get; set; }
    public DocOneFile DocOneFile { get; set; }
}
