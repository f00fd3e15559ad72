namespace valdaRia.Core.Domain.Models.Enums;

public static class LogTagGroup
{
    /// <summary>
    /// The value equals the name, so log entries can be filtered by this text.
    /// </summary>
    public const string LineDelivery = "LineDelivery";
}
