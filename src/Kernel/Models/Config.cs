using valdaRia.Core.Domain.Models.Enums;

namespace valdaRia.Domain.Core.Models;

/// <summary>
/// A stored configuration value, keyed by its ConfigType.
/// </summary>
public class Config
{
    public ConfigType Id { get; set; }
    public string Value { get; set; }
}
