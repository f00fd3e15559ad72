using valdaRia.Domain.Core.Interfaces;
using ZonedDateTime;

namespace valdaRia.Delivery.Host;

/// <summary>
/// Reads the clock through ZonedDateTimeHelper rather than DateTime.Now.
/// </summary>
public class DateTimeService : IDateTimeService
{
    public DateTime Now => ZonedDateTimeHelper.Now;
}
