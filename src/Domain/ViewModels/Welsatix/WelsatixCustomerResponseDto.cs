namespace valdaRia.Delivery.Domain.ViewModels.Welsatix;

/// <summary>
/// Pairs a customer code with the customer's name.
/// </summary>
public class WelsatixCustomerResponseDto
{
    public string CustomerCode { get; set; }
    public string CustomerName { get; set; }
}
