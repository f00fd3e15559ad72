namespace valdaRia.Delivery.Domain.ViewModels.Welsatix;

/// <summary>
/// Wraps a payload of any type T in a Data property.
/// </summary>
public class WelsatixResponse<T>
{
    public T Data { get; set; }
}
