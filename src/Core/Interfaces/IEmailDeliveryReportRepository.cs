using valdaRia.Domain.Core.Models;

namespace valdaRia.Core.Domain.Interfaces;

public interface IEmailDeliveryReportRepository
{
    IQueryable<EmailDeliveryReport> GetAll();

    /// <summary>
    /// Add and update each save to the database at once.
    /// </summary>
    Task AddAsync(EmailDeliveryReport report);

    Task UpdateAsync(EmailDeliveryReport report);
}
