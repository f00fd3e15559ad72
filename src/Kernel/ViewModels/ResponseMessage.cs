namespace valdaRia.Domain.Core.ViewModels;

/// <summary>
/// Wraps any object as read-only Data, set only by the constructor.
/// </summary>
public class ResponseMessage
{
    public ResponseMessage(object data)
    {
        Data = data;
    }

    public object Data { get; }
}
