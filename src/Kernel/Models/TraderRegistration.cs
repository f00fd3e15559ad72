namespace valdaRia.Domain.Core.Models;

/// <summary>
/// A row keyed by tax id, holding one profile code.
/// </summary>
public class TraderRegistration
{
    public string TaxId { get; set; }
    public string ProfileCode { get; set; }
}
