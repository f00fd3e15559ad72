namespace valdaRia.Domain.Core.Models;

/// <summary>
/// One row per user and section name, the two forming the key, with a product code.
/// </summary>
public class UserAuthorization
{
    public string UserId { get; set; }
    public string SectionName { get; set; }
    public string ProductCode { get; set; }
}
