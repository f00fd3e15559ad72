/*
 * Request for a delivery report, naming a transaction id such as the one a send response returns.
 */
namespace valdaRia.Delivery.Domain.Models.SmsMkt;

public class SmsMktGetDeliveryStatus
{
    public SmsMktGetDeliveryStatus(string transactionId)
    {
        TransactionId = transactionId;
    }

    public string TransactionId { get; }
}
