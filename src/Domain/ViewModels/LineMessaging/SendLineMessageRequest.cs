/*
 * Addresses a list of text messages to one recipient string.
 */
namespace valdaRia.Delivery.Domain.ViewModels.LineMessaging;

public class SendLineMessageRequest
{
    public string To { get; set; }
    public List<LineTextMessage> Messages { get; set; }
}
