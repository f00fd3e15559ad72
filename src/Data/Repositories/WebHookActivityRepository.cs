/*
 * Reads the webhook configurations for a job task and records webhook activity. The configuration
 * query joins through job tasks inside the database, so it returns nothing unless a job task
 * exists for the e-tax number. Each configuration appears once however many tasks match. AddAsync
 * saves at once.
 */
using Microsoft.EntityFrameworkCore;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Delivery.Data.Repositories;

public class WebHookActivityRepository : IWebHookActivityRepository
{
    private readonly ValdaRiaDbContext context;

    public WebHookActivityRepository(ValdaRiaDbContext context)
    {
        this.context = context;
    }

    /// <summary>
    /// The webhook configurations of the company that owns the job task.
    /// </summary>
    public Task<List<WebhookConfiguration>> GetByEtaxNoAsync(string etaxNo) =>
        context.WebhookConfigurations
            .Where(config => context.JobTasks.Any(task => task.EtaxNo == etaxNo && task.CompanyCode == config.CompanyCode))
            .ToListAsync();

    public async Task AddAsync(WebHookActivity activity)
    {
        context.WebHookActivities.Add(activity);
        await context.SaveChangesAsync();
    }
}
