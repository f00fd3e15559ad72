/*
 * Carries an integer quantity increment together with a type string.
 */
namespace valdaRia.Delivery.Domain.Models.TOne;

public class UpdateTotalQtyTaskDto
{
    public int IncrementalQty { get; set; }
    public string Type { get; set; }
}
