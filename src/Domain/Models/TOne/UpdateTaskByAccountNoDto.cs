/*
 * Carries an account number, a document number and an integer status id.
 */
namespace valdaRia.Delivery.Domain.Models.TOne;

public class UpdateTaskByAccountNoDto
{
    public string AccountNo { get; set; }
    public string DocumentNo { get; set; }
    public int StatusId { get; set; }
}
