/*
 * Result of an API key lookup, giving the customer code the key belongs to.
 */
namespace valdaRia.Delivery.Domain.Models.TOne;

public class DocOneApisKey
{
    public string CustomerCode { get; set; }
}
