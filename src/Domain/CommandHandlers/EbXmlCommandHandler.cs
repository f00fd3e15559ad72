/*
 * Three of the four requests only pick documents and publish events, and the fourth,
 * UploadEbXmlCommand, does the network work for one document. The plain and scheduled commands
 * both call PublishUploadsAsync with no document filter, and the custom command passes its list.
 * The upload finds the XML file through the app settings from company, product and detail, and
 * posts it to the configured RD endpoint. Only a success status marks the detail sent and saves
 * it, so a refused document keeps its RD status unchanged.
 */
using System.Net.Http.Headers;
using EventBus.Abstractions;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using valdaRia.Core.Domain.Helpers;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.Models;
using valdaRia.Delivery.Domain.Commands.EbXmls;
using valdaRia.Delivery.Domain.IntegrationEvents;
using valdaRia.Delivery.Domain.Models.Constants;

namespace valdaRia.Delivery.Domain.CommandHandlers;

/// <summary>
/// Transfers a job task's documents to the tax authority: one UploadEbXmlIntegrationEvent per
/// finished (9999) document that has no RD status yet, and each upload posts the document's XML
/// and stores the RD status once the tax authority has taken it.
/// </summary>
public class EbXmlCommandHandler :
    IRequestHandler<ProcessTaskTransferRdCommand, bool>,
    IRequestHandler<ProcessTaskTransferRdScheduleCommand, bool>,
    IRequestHandler<UploadEbXmlCommand, bool>,
    IRequestHandler<ProcessTaskTransferRdCustomCommand, bool>
{
    private readonly IJobTaskDetailRepository jobTaskDetailRepository;
    private readonly ICompanyRepository companyRepository;
    private readonly IProductRepository productRepository;
    private readonly IEventBus eventBus;
    private readonly IHttpClientFactory httpClientFactory;
    private readonly AppSettings appSettings;
    private readonly ILogger<EbXmlCommandHandler> logger;

    public EbXmlCommandHandler(IJobTaskDetailRepository jobTaskDetailRepository, ICompanyRepository companyRepository, IProductRepository productRepository,
        IEventBus eventBus, IHttpClientFactory httpClientFactory, IOptions<AppSettings> appSettings, ILogger<EbXmlCommandHandler> logger)
    {
        this.jobTaskDetailRepository = jobTaskDetailRepository;
        this.companyRepository = companyRepository;
        this.productRepository = productRepository;
        this.eventBus = eventBus;
        this.httpClientFactory = httpClientFactory;
        this.appSettings = appSettings.Value;
        this.logger = logger;
    }

    public Task<bool> Handle(ProcessTaskTransferRdCommand request, CancellationToken cancellationToken) => PublishUploadsAsync(request.EtaxNo, null);

    public Task<bool> Handle(ProcessTaskTransferRdScheduleCommand request, CancellationToken cancellationToken) => PublishUploadsAsync(request.EtaxNo, null);

    public async Task<bool> Handle(UploadEbXmlCommand request, CancellationToken cancellationToken)
    {
        // An unknown job task and document pair answers false before any file is opened or request
        // is made.
        var detail = await jobTaskDetailRepository.GetAll().FirstOrDefaultAsync(it => it.EtaxNo == request.EtaxNo && it.DocumentNo == request.DocumentNo, cancellationToken);
        if (detail == null)
        {
            return false;
        }

        var company = await companyRepository.GetByCompanyCode(detail.CompanyCode);
        // The product is looked up by the detail's own product, company and template codes, and
        // with the company it locates the XML file.
        var product = await productRepository.GetProductDetailByCompany(detail.ProductCode, detail.CompanyCode, detail.TemplateNo);

        // File.OpenRead throws for a missing file rather than answering false, and await using
        // closes the stream after the post.
        await using var xml = File.OpenRead(appSettings.GetXmlFile(company, product, detail));
        var content = new StreamContent(xml);
        content.Headers.ContentType = new MediaTypeHeaderValue("application/xml");
        // Both values are escaped, so a document number "INV 01/2" goes out as "INV%2001%2F2", and
        // a null TaxId is sent as an empty value.
        var url = $"{appSettings.RdEbXmlEndpoint}?taxId={Uri.EscapeDataString(company.TaxId ?? "")}&documentNo={Uri.EscapeDataString(detail.DocumentNo)}";
        using var response = await httpClientFactory.CreateClient().PostAsync(url, content, cancellationToken);
        // The body is read before the status check so the refusal warning and the success log can
        // both include it.
        var answer = await response.Content.ReadAsStringAsync(cancellationToken);
        if (!response.IsSuccessStatusCode)
        {
            logger.LogWarning("The tax authority refused document {DocumentNo} of {EtaxNo}: {Status} {Answer}", detail.DocumentNo, detail.EtaxNo, (int)response.StatusCode, answer);
            return false;
        }

        // Setting the status only here keeps the selection in PublishUploadsAsync, which wants a
        // null RD status, from sending this document again.
        detail.RdstatusId = RdStatus.Sent;
        await jobTaskDetailRepository.SaveChangesAsync();
        logger.LogInformation("Document {DocumentNo} of {EtaxNo} sent to the tax authority, reference {Reference}", detail.DocumentNo, detail.EtaxNo, answer);
        return true;
    }

    public Task<bool> Handle(ProcessTaskTransferRdCustomCommand request, CancellationToken cancellationToken) => PublishUploadsAsync(request.EtaxNo, request.DocumentNos);

    /// <summary>
    /// Publishes an upload for each finished (9999) document of the job task (only those named, when
    /// documentNos is given) that has no RD status, so a document already sent is not sent again.
    /// </summary>
    private async Task<bool> PublishUploadsAsync(string etaxNo, List<string> documentNos)
    {
        // This only builds the query, and the optional document filter is added to it before it
        // runs once at ToListAsync.
        var details = jobTaskDetailRepository.GetAll().Where(it => it.EtaxNo == etaxNo && it.StatusId == 9999 && it.RdstatusId == null);
        if (documentNos != null)
        {
            // Contains on the list becomes an IN filter in the database, and an empty list matches
            // nothing, so no event is published but true is still answered.
            details = details.Where(it => documentNos.Contains(it.DocumentNo));
        }

        // Only document numbers are read, and events go out one at a time, so an exception part
        // way leaves the earlier events already published.
        foreach (var documentNo in await details.Select(it => it.DocumentNo).ToListAsync())
        {
            await eventBus.PublishAsync(new UploadEbXmlIntegrationEvent(etaxNo, documentNo));
        }

        // True here means only that publishing finished, even for zero documents, not that any
        // upload succeeded.
        return true;
    }
}
