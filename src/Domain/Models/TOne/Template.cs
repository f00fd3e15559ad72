namespace valdaRia.Delivery.Domain.Models.TOne;

public class Template
{
}
