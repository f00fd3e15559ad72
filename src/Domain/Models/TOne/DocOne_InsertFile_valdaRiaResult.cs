/*
 * Declares no members; InsertDocOneFile returns a list of these.
 */
namespace valdaRia.Delivery.Domain.Models.TOne;

public class DocOne_InsertFile_valdaRiaResult
{
}
