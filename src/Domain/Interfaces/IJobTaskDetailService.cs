/*
 * Sends one job task document to a buyer's e-mail; a flag marks resends.
 */
namespace valdaRia.Delivery.Domain.Interfaces;

public interface IJobTaskDetailService
{
    Task<bool> SendDocumentToBuyer(string etaxNo, string documentNo, string emailAddress, bool resendRequested = false);
}
