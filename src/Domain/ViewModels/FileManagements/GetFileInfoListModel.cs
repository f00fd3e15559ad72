/*
 * Carries an API key with search, product code and date filters; both dates travel as strings, not
 * DateTime values.
 */
namespace valdaRia.Delivery.Domain.ViewModels.FileManagements;

public class GetFileInfoListModel
{
    public string ApiKey { get; set; }
    public string SearchString { get; set; }
    public string ProductCode { get; set; }
    public string DateCycle { get; set; }
    public string DateIssue { get; set; }
}
