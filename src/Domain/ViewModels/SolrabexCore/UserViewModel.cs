/*
 * Carries a user's id and name, both as strings.
 */
namespace valdaRia.Delivery.Domain.ViewModels.SolrabexCore;

public class UserViewModel
{
    public string Id { get; set; }
    public string Name { get; set; }
}
