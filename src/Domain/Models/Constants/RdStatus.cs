namespace valdaRia.Delivery.Domain.Models.Constants;

/// <summary>
/// Tax-authority (RD) statuses of a document, stored on JobTaskDetail.RdstatusId. A document with
/// no RD status has not been sent yet; 4009 leaves it out of the XML search.
/// </summary>
public static class RdStatus
{
    public const int Sent = 4001;
}
