using valdaRia.Domain.Core.Commands;

namespace valdaRia.Core.Domain.Commands;

/// <summary>
/// JobOrderNo is optional and stays null when it is left out.
/// </summary>
public class AddEmailDeliveryReportCommand(string etaxNo, string documentNo, string emailAddress, bool isResend, string jobOrderNo = null) : Command
{
    public string EtaxNo { get; } = etaxNo;
    public string DocumentNo { get; } = documentNo;
    public string EmailAddress { get; } = emailAddress;
    public bool IsResend { get; } = isResend;
    public string JobOrderNo { get; } = jobOrderNo;
}
