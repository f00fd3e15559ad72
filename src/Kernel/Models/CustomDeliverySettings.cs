namespace valdaRia.Domain.Core.Models;

/// <summary>
/// Bit flags stored on Product; its one named value is 1.
/// </summary>
[Flags]
public enum CustomDeliverySettings
{
    UseBuyerTaxNoAsAccountNo = 1
}
