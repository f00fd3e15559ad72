/*
 * Checks DocOne integrity; takes no input and returns no result.
 */
namespace valdaRia.Delivery.Domain.Interfaces;

public interface IIntegrityCheckService
{
    Task VerifyDocOneIntegrityAsync();
}
