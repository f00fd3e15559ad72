namespace valdaRia.Domain.Core.Models;

public class TraderRegistration
{
    public string ProfileCode { get; set; }
}
