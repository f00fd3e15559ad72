namespace valdaRia.Domain.Core.ViewModels;

/// <summary>
/// Carries a keyword and an array of integer status group ids.
/// </summary>
public class ReportQueryXlsx
{
    public string Keyword { get; set; }
    public int[] StatusGroup { get; set; }
}
