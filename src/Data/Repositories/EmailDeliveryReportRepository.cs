/*
 * Stores e-mail delivery reports and exposes them as an open query. AddAsync and UpdateAsync each
 * save at once, so any other pending changes on the same context are committed with them. Update
 * marks every property of the report as modified.
 */
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Delivery.Data.Repositories;

public class EmailDeliveryReportRepository : IEmailDeliveryReportRepository
{
    private readonly ValdaRiaDbContext context;

    public EmailDeliveryReportRepository(ValdaRiaDbContext context)
    {
        this.context = context;
    }

    public IQueryable<EmailDeliveryReport> GetAll() => context.EmailDeliveryReports;

    public async Task AddAsync(EmailDeliveryReport report)
    {
        context.EmailDeliveryReports.Add(report);
        await context.SaveChangesAsync();
    }

    public async Task UpdateAsync(EmailDeliveryReport report)
    {
        context.EmailDeliveryReports.Update(report);
        await context.SaveChangesAsync();
    }
}
