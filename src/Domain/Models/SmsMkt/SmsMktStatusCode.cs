/*
 * A Code of "000" in SmsMktResponse marks success.
 */
namespace valdaRia.Delivery.Domain.Models.SmsMkt;

public static class SmsMktStatusCode
{
    public const string Success = "000";
}
