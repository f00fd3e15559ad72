namespace valdaRia.Delivery.Domain.ViewModels.LineMessaging;

/// <summary>
/// A LINE text message, one of the one to five messages a push carries.
/// </summary>
public class LineTextMessage
{
    public string Type => "text";
    public string Text { get; set; }
}
