namespace valdaRia.Core.Domain.Models.Enums;

/// <summary>
/// Keys of the stored configuration values.
/// </summary>
public enum ConfigType
{
    DocOne = 1
}
