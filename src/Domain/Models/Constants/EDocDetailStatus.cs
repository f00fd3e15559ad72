namespace valdaRia.Delivery.Domain.Models.Constants;

/// <summary>
/// Status of an EDoc task detail once its document file is in the job order's EDoc folder.
/// </summary>
public static class EDocDetailStatus
{
    public const int FileCopied = 1;
}
