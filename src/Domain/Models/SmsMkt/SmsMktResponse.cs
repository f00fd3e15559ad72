/*
 * Generic reply envelope: success flag, code and detail text, and a typed Result payload.
 */
namespace valdaRia.Delivery.Domain.Models.SmsMkt;

public class SmsMktResponse<T>
{
    public bool IsSuccess { get; set; }
    public string Code { get; set; }
    public string Detail { get; set; }
    public T Result { get; set; }
}
