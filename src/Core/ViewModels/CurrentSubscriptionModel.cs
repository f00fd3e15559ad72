namespace valdaRia.Core.Domain.ViewModels;

public class CurrentSubscriptionModel
{
}
