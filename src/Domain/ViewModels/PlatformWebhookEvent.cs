/*
 * Holds a topic number, an event number and a name string.
 */
namespace valdaRia.Delivery.Domain.ViewModels;

public class PlatformWebhookEvent
{
    public int Topic { get; set; }
    public int Event { get; set; }
    public string TopicEvent { get; set; }
}
