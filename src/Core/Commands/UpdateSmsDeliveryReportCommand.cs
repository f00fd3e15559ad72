using valdaRia.Domain.Core.Commands;

namespace valdaRia.Core.Domain.Commands;

/// <summary>
/// The first four values pick the report rows. The last two are written to those rows.
/// </summary>
public class UpdateSmsDeliveryReportCommand(string jobOrderNo, string accountNo, string documentNo, string telNo, bool isSuccess, string result) : Command
{
    public string JobOrderNo { get; } = jobOrderNo;
    public string AccountNo { get; } = accountNo;
    public string DocumentNo { get; } = documentNo;
    public string TelNo { get; } = telNo;
    public bool IsSuccess { get; } = isSuccess;
    public string Result { get; } = result;
}
