using System.Text;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using Renci.SshNet;
using valdaRia.Core.Domain.Helpers;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.Models;
using valdaRia.Delivery.Domain.Commands.ExternalSftp;

namespace valdaRia.Delivery.Domain.CommandHandlers;

/// <summary>
/// Uploads each finished (9999) document's PDF and XML of a job task to the company's SFTP server,
/// logging in with the company's private key; an unknown job task, or a company without SFTP
/// settings, answers false. Each file keeps its path under the base path it was written to, so
/// the server holds {remote folder}/{yyyyMMdd}/PDF/{PDF name} and
/// {remote folder}/{yyyyMMdd}/XML/{DocumentNo}.xml; missing folders under the remote folder are
/// made, and a file sent again is overwritten.
/// </summary>
public class ExternalSftpCommandHandler : IRequestHandler<UploadExternalSftpCommand, bool>
{
    private readonly IJobTaskRepository jobTaskRepository;
    private readonly IJobTaskDetailRepository jobTaskDetailRepository;
    private readonly ICompanyRepository companyRepository;
    private readonly IProductRepository productRepository;
    private readonly AppSettings appSettings;

    public ExternalSftpCommandHandler(IJobTaskRepository jobTaskRepository, IJobTaskDetailRepository jobTaskDetailRepository, ICompanyRepository companyRepository,
        IProductRepository productRepository, IOptions<AppSettings> appSettings)
    {
        this.jobTaskRepository = jobTaskRepository;
        this.jobTaskDetailRepository = jobTaskDetailRepository;
        this.companyRepository = companyRepository;
        this.productRepository = productRepository;
        this.appSettings = appSettings.Value;
    }

    public async Task<bool> Handle(UploadExternalSftpCommand request, CancellationToken cancellationToken)
    {
        var jobTask = await jobTaskRepository.GetByIdAsync(request.EtaxNo);
        var company = jobTask == null ? null : await companyRepository.GetByCompanyCode(jobTask.CompanyCode);
        if (company?.SftpHost == null || company.SftpPrivateKey == null)
        {
            return false;
        }

        var details = await jobTaskDetailRepository.GetAll().Where(it => it.EtaxNo == request.EtaxNo && it.StatusId == 9999).ToListAsync(cancellationToken);

        using var privateKey = new PrivateKeyFile(new MemoryStream(Encoding.UTF8.GetBytes(company.SftpPrivateKey)));
        using var client = new SftpClient(company.SftpHost, company.SftpPort ?? 22, company.SftpUserName, privateKey);
        await client.ConnectAsync(cancellationToken);
        foreach (var detail in details)
        {
            var product = await productRepository.GetProductDetailByCompany(detail.ProductCode, detail.CompanyCode, detail.TemplateNo);
            foreach (var file in new[] { appSettings.GetPdfFile(company, product, detail), appSettings.GetXmlFile(company, product, detail) })
            {
                var folder = company.SftpRemoteFolder;
                var relative = Path.GetRelativePath(product?.BasePath ?? company.BasePath, file).Split(Path.DirectorySeparatorChar);
                foreach (var part in relative[..^1])
                {
                    folder += "/" + part;
                    if (!await client.ExistsAsync(folder, cancellationToken))
                    {
                        await client.CreateDirectoryAsync(folder, cancellationToken);
                    }
                }

                await using var stream = File.OpenRead(file);
                await client.UploadFileAsync(stream, folder + "/" + relative[^1], cancellationToken);
            }
        }

        return true;
    }
}
