/*
 * Carries only a role name string.
 */
namespace valdaRia.Delivery.Domain.ViewModels.SolrabexCore;

public class RoleViewModel
{
    public string Name { get; set; }
}
