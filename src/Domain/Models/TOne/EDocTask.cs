/*
 * An EDoc task per job order, keyed by customer, product, template, cycle and delivery TypeId
 * (DeliveryType's number), with its total quantity.
 */
namespace valdaRia.Delivery.Domain.Models.TOne;

public class EDocTask
{
    public string JobOrderNo { get; set; }
    public string CustomerCode { get; set; }
    public string ProductCode { get; set; }
    public string EDocProductCode { get; set; }
    public string TemplateNo { get; set; }
    public DateTime Cycle { get; set; }
    public int TypeId { get; set; }
    public int TotalQty { get; set; }
}
