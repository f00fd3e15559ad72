/*
 * Endpoint, API key and secret used to reach the SMS gateway.
 */
namespace valdaRia.Delivery.Domain.Models.SmsMkt;

public class SmsMktSettings
{
    public string ApiEndpoint { get; set; }
    public string ApiKey { get; set; }
    public string ApiSecret { get; set; }
}
