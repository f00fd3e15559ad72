/*
 * Describes one listed file: row id and file id, issue and cycle dates, product code, account name
 * and file name.
 */
namespace valdaRia.Delivery.Domain.ViewModels.FileManagements;

public class DocOneFileModel
{
    public int Id { get; set; }
    public int FileId { get; set; }
    public DateTime DateIssue { get; set; }
    public DateTime DateCycle { get; set; }
    public string ProductCode { get; set; }
    public string AccountName { get; set; }
    public string FileName { get; set; }
}
