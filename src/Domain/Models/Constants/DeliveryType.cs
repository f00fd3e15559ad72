namespace valdaRia.Delivery.Domain.Models.Constants;

public enum DeliveryType
{
}
