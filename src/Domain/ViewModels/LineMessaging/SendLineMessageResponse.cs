/*
 * Empty base shared by the success and error response classes.
 */
namespace valdaRia.Delivery.Domain.ViewModels.LineMessaging;

public class SendLineMessageResponse
{
}
