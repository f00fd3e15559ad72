namespace valdaRia.Delivery.Domain.Models.Constants;

/// <summary>
/// The channel an EDoc task delivers through; the document API stores it as its number.
/// </summary>
public enum DeliveryType
{
    Email = 1,
    Print = 2,
    Sms = 3
}
