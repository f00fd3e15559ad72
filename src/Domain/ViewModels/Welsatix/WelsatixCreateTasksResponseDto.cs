namespace valdaRia.Delivery.Domain.ViewModels.Welsatix;

public class WelsatixCreateTasksResponseDto
{
}
