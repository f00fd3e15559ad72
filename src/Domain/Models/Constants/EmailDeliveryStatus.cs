namespace valdaRia.Delivery.Domain.Models.Constants;

/// <summary>
/// Status of an e-mail delivery report: waiting for the document API's mailer, failed, or sent
/// (9999, finished).
/// </summary>
public static class EmailDeliveryStatus
{
    public const int Waiting = 1;
    public const int Failed = 2;
    public const int Sent = 9999;
}
