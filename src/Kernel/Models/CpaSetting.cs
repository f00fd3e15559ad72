/*
 * A row keyed by its industry code, its only column.
 */
namespace valdaRia.Domain.Core.Models;

public class CpaSetting
{
    public string IndustryCode { get; set; }
}
