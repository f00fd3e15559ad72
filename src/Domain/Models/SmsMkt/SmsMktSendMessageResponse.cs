/*
 * Reply to a send: the transaction id and the credits it used.
 */
namespace valdaRia.Delivery.Domain.Models.SmsMkt;

public class SmsMktSendMessageResponse
{
    public string TransactionId { get; set; }
    public int UsedCredit { get; set; }
}
