/*
 * Request body for sending one message text to a phone from a sender.
 */
namespace valdaRia.Delivery.Domain.Models.SmsMkt;

public class SmsMktSendMessage
{
    public string Message { get; set; }
    public string Phone { get; set; }
    public string Sender { get; set; }
}
