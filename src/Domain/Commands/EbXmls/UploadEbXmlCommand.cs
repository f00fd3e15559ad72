/*
 * Names one document of one job task, whose XML file EbXmlCommandHandler posts.
 */
using valdaRia.Domain.Core.Commands;

namespace valdaRia.Delivery.Domain.Commands.EbXmls;

public class UploadEbXmlCommand(string etaxNo, string documentNo) : Command
{
    public string EtaxNo { get; } = etaxNo;
    public string DocumentNo { get; } = documentNo;
}
