/*
 * Holds one event's topic number, event number and name string.
 */
namespace valdaRia.Delivery.Domain.ViewModels;

public class WebhookEventViewModel
{
    public int Topic { get; set; }
    public int Event { get; set; }
    public string TopicEvent { get; set; }
}
