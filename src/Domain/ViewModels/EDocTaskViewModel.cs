/*
 * Pairs a job order number with an integer total quantity.
 */
namespace valdaRia.Delivery.Domain.ViewModels;

public class EDocTaskViewModel
{
    public string JobOrderNo { get; set; }
    public int TotalQty { get; set; }
}
