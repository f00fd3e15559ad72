/*
 * Read-only request holding customer, product and template codes, a cycle date-time and a
 * DeliveryType, the enum whose Email, Sms and Print values the delivery handlers use.
 */
using valdaRia.Delivery.Domain.Models.Constants;
using valdaRia.Domain.Core.Commands;

namespace valdaRia.Delivery.Domain.Commands.EDocs;

public class CreateEDocTaskCommand(string customerCode, string productCode, string templateNo, DateTime cycle, DeliveryType type) : Command
{
    public string CustomerCode { get; } = customerCode;
    public string ProductCode { get; } = productCode;
    public string TemplateNo { get; } = templateNo;
    public DateTime Cycle { get; } = cycle;
    public DeliveryType Type { get; } = type;
}
