/*
 * Carries a start and end date and a list of document type strings.
 */
namespace valdaRia.Delivery.Domain.ViewModels.FileManagements;

public class DownloadByDateTimeModel
{
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
    public List<string> DocumentTypes { get; set; }
}
