namespace valdaRia.Delivery.Domain.ViewModels.Welsatix;

/// <summary>
/// Returns a created task's integer id and its subject.
/// </summary>
public class WelsatixCreateTasksResponseDto
{
    public int TaskId { get; set; }
    public string Subject { get; set; }
}
