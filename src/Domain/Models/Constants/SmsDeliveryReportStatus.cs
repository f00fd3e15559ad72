namespace valdaRia.Delivery.Domain.Models.Constants;

/// <summary>
/// Status of an SMS delivery report row: sent and waiting for the gateway's delivery report, or
/// finished (9999) once the report gave its result.
/// </summary>
public static class SmsDeliveryReportStatus
{
    public const int Waiting = 1;
    public const int Finished = 9999;
}
