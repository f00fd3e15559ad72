namespace valdaRia.Delivery.Domain.ViewModels.SolrabexCore;

public class RoleViewModel
{
}
