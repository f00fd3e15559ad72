using valdaRia.Domain.Core.Interfaces;

namespace valdaRia.Delivery.Host;

/// <summary>
/// Who is asking within one scope; whoever opens the scope sets it.
/// </summary>
public class SystemUser : ISystemUser
{
    public string CompanyCode { get; set; }
    public string UserId { get; set; }
    public string Username { get; set; }
    public string BearerToken { get; set; }

    public string GetBearerToken() => BearerToken;
}
