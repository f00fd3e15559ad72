/*
 * The success form, listing the sent messages as untyped objects.
 */
namespace valdaRia.Delivery.Domain.ViewModels.LineMessaging;

public class SendLineMessageSuccessResponse : SendLineMessageResponse
{
    public List<object> SentMessages { get; set; }
}
