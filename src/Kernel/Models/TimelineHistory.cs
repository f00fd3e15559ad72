namespace valdaRia.Domain.Core.Models;

/// <summary>
/// One step in the history of a job task's document.
/// </summary>
public class TimelineHistory
{
    public int Id { get; set; }
    public string EtaxNo { get; set; }
    public string DocumentNo { get; set; }
    public string Description { get; set; }
    public DateTime DateCreated { get; set; }
}
