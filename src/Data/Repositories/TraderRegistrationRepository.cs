/*
 * Finds a trader registration by tax id, its key, through FindAsync, which gives null when no
 * registration has that id.
 */
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Delivery.Data.Repositories;

public class TraderRegistrationRepository : ITraderRegistrationRepository
{
    private readonly ValdaRiaDbContext context;

    public TraderRegistrationRepository(ValdaRiaDbContext context)
    {
        this.context = context;
    }

    public async Task<TraderRegistration> GetTraderRegistrationByTaxId(string taxId) => await context.TraderRegistrations.FindAsync(taxId);
}
