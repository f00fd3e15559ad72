using valdaRia.Delivery.Domain.Interfaces;

namespace valdaRia.Delivery.Application.Services;

public class JobTaskDetailService : IJobTaskDetailService
{
    public Task<bool> SendDocumentToBuyer(string etaxNo, string documentNo, string emailAddress, bool resendRequested = false) => throw new NotSupportedException("Resend a document is not written yet.");
}
