namespace valdaRia.Core.Domain.Models.Enums;

public enum StorageR2PreFix
{
    /// <summary>
    /// When passed by name as the prefix, it selects the Storage:Outbox settings group.
    /// </summary>
    Outbox
}
