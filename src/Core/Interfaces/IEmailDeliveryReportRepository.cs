using valdaRia.Domain.Core.Models;

namespace valdaRia.Core.Domain.Interfaces;

public interface IEmailDeliveryReportRepository
{
    IQueryable<EmailDeliveryReport> GetAll();
}
