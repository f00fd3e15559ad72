/*
 * Carries a single email address string, its only field.
 */
namespace valdaRia.Delivery.Domain.ViewModels;

public class EDocResendRequestViewModel
{
    public string EmailAddress { get; set; }
}
