namespace valdaRia.Delivery.Domain.ViewModels.Welsatix;

/// <summary>
/// Carries a customer code, subject and description for a task.
/// </summary>
public class WelsatixCreationTaskDto
{
    public string CustomerCode { get; set; }
    public string Subject { get; set; }
    public string Description { get; set; }
}
