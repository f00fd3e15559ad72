/*
 * A certificate row for a customer. Both validity dates are nullable, so they must be checked
 * before comparing.
 */
namespace valdaRia.Delivery.Domain.Models.DocSign;

public class Certificate
{
    public int Id { get; set; }
    public string CustomerCode { get; set; }
    public string CustomerGroup { get; set; }
    public DateTime? DateValidFrom { get; set; }
    public DateTime? DateExpired { get; set; }
}
