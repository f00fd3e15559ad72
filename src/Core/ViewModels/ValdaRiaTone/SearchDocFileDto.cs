/*
 * Search criteria for document files. Every field is a string, so callers pass dates already
 * formatted; DocOneFileStore fills them with ToDefaultDateString.
 */
namespace valdaRia.Core.Domain.ViewModels.ValdaRiaTone;

public class SearchDocFileDto
{
    public string Search { get; set; }
    public string CompanyCode { get; set; }
    public string ProductCode { get; set; }
    public string DateCycle { get; set; }
    public string IssueDate { get; set; }
    public string Extension { get; set; }
}
