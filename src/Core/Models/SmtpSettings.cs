namespace valdaRia.Core.Domain.Models;

/// <summary>
/// The mail server documents are sent to buyers through. With a pickup directory, each mail is
/// written there as an .eml file instead of being sent.
/// </summary>
public class SmtpSettings
{
    public string Host { get; set; }
    public int Port { get; set; }
    public string From { get; set; }
    public string PickupDirectoryLocation { get; set; }
}
