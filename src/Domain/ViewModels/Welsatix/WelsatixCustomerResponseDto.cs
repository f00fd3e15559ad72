namespace valdaRia.Delivery.Domain.ViewModels.Welsatix;

public class WelsatixCustomerResponseDto
{
}
