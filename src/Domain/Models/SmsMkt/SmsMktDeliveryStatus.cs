/*
 * Delivery states of an SMS; Pending is 0 and the others count up from it.
 */
namespace valdaRia.Delivery.Domain.Models.SmsMkt;

public enum SmsMktDeliveryStatus
{
    Pending,
    Delivered,
    Undeliverable,
    Blocked,
    Expired
}
