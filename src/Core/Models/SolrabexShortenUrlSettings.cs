namespace valdaRia.Core.Domain.Models;

public class SolrabexShortenUrlSettings
{
    /// <summary>
    /// Configuration keys must match these property names exactly as spelled.
    /// </summary>
    public string GeneraterEndpoint { get; set; }
    public string Key { get; set; }
}
