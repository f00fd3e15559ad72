/*
 * Carries a single sender name string and nothing else.
 */
namespace valdaRia.Delivery.Domain.Models.TOne;

public class SmsSender
{
    public string SenderName { get; set; }
}
