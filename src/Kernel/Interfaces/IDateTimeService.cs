/*
 * Exposes the current time as one read-only Now property.
 */
namespace valdaRia.Domain.Core.Interfaces;

public interface IDateTimeService
{
    DateTime Now { get; }
}
