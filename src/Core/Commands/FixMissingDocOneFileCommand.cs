using valdaRia.Domain.Core.Commands;

namespace valdaRia.Core.Domain.Commands;

/// <summary>
/// Names one document by its EtaxNo and document number.
/// </summary>
public class FixMissingDocOneFileCommand(string etaxNo, string documentNo) : Command
{
    public string EtaxNo { get; } = etaxNo;
    public string DocumentNo { get; } = documentNo;
}
