/*
 * Filter naming the job orders whose delivery reports are wanted.
 */
namespace valdaRia.Delivery.Domain.Models.TOne;

public class DelivertReportFilterDto
{
    public List<string> JobOrderNos { get; set; }
}
