/*
 * Reads one setting value from the Configs table by its ConfigType id. Only the Value column is
 * selected, and a missing row gives null; DocOneFileStore uses the DocOne entry as its root
 * folder.
 */
using Microsoft.EntityFrameworkCore;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.Models.Enums;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Delivery.Data.Repositories;

public class ConfigurationRepository : IConfigurationRepository
{
    private readonly ValdaRiaDbContext context;

    public ConfigurationRepository(ValdaRiaDbContext context)
    {
        this.context = context;
    }

    public Task<string> GetValueByIdAsync(ConfigType id) => context.Configs.Where(it => it.Id == id).Select(it => it.Value).FirstOrDefaultAsync();
}
