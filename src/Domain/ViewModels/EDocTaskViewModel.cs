namespace valdaRia.Delivery.Domain.ViewModels;

public class EDocTaskViewModel
{
}
