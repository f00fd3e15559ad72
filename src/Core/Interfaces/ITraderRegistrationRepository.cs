using valdaRia.Domain.Core.Models;

namespace valdaRia.Core.Domain.Interfaces;

public interface ITraderRegistrationRepository
{
    /// <summary>
    /// The tax id is the key. Returns null when it is absent.
    /// </summary>
    Task<TraderRegistration> GetTraderRegistrationByTaxId(string taxId);
}
