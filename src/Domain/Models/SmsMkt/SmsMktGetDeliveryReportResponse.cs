/*
 * One delivery report row: the phone, its delivery status and the credit used.
 */
namespace valdaRia.Delivery.Domain.Models.SmsMkt;

public class SmsMktGetDeliveryReportResponse
{
    public string Phone { get; set; }
    public SmsMktDeliveryStatus Status { get; set; }
    public int Credit { get; set; }
}
