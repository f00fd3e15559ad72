/*
 * The error form of a send response, adding message text to the base.
 */
namespace valdaRia.Delivery.Domain.ViewModels.LineMessaging;

public class SendLineMessageErrorResponse : SendLineMessageResponse
{
    public string Message { get; set; }
}
