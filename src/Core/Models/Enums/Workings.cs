namespace valdaRia.Core.Domain.Models.Enums;

/// <summary>
/// The files a product delivers, stored as bits of Product.WorkingFlag.
/// </summary>
[Flags]
public enum Workings
{
    SendPdf = 1,
    SendXml = 2
}
