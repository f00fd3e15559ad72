/*
 * Carries the EtaxNo whose finished documents ExternalSftpCommandHandler uploads by SFTP.
 */
using valdaRia.Domain.Core.Commands;

namespace valdaRia.Delivery.Domain.Commands.ExternalSftp;

public class UploadExternalSftpCommand(string etaxNo) : Command
{
    public string EtaxNo { get; } = etaxNo;
}
