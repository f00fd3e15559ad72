/*
 * Reads the job task, its finished details without tracking and the task's company once. For each
 * detail it then looks up the product by the detail's product, company and template codes. The job
 * order number, detail, company and product go to DocumentSms.SendAsync.
 */
using MediatR;
using Microsoft.EntityFrameworkCore;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Delivery.Domain.Commands.Sms;

namespace valdaRia.Delivery.Domain.CommandHandlers;

/// <summary>
/// Texts each finished document of the job task directly to its buyer, under the job task's own
/// job order number; answers whether all were sent.
/// </summary>
public class SendAllSmsCommandHandler : IRequestHandler<SendAllSmsCommand, bool>
{
    private readonly IJobTaskRepository jobTaskRepository;
    private readonly IJobTaskDetailRepository jobTaskDetailRepository;
    private readonly ICompanyRepository companyRepository;
    private readonly IProductRepository productRepository;
    private readonly DocumentSms documentSms;

    public SendAllSmsCommandHandler(IJobTaskRepository jobTaskRepository, IJobTaskDetailRepository jobTaskDetailRepository, ICompanyRepository companyRepository, IProductRepository productRepository, DocumentSms documentSms)
    {
        this.jobTaskRepository = jobTaskRepository;
        this.jobTaskDetailRepository = jobTaskDetailRepository;
        this.companyRepository = companyRepository;
        this.productRepository = productRepository;
        this.documentSms = documentSms;
    }

    public async Task<bool> Handle(SendAllSmsCommand request, CancellationToken cancellationToken)
    {
        var task = await jobTaskRepository.GetByIdAsync(request.EtaxNo);
        if (task == null)
        {
            // An unknown job task answers false before any detail is read.
            return false;
        }

        // There is no contact filter here, unlike the address check in SendAllEmailHandler.
        var taskDetails = await jobTaskDetailRepository.GetAll().AsNoTracking().Where(it => it.EtaxNo == request.EtaxNo && it.StatusId == 9999).ToListAsync(cancellationToken);
        // The company comes from the task's CompanyCode, while each product lookup uses the
        // detail's own CompanyCode.
        var company = await companyRepository.GetByCompanyCode(task.CompanyCode);
        var allSent = true;
        foreach (var taskDetail in taskDetails)
        {
            var product = await productRepository.GetProductDetailByCompany(taskDetail.ProductCode, taskDetail.CompanyCode, taskDetail.TemplateNo);
            // With &=, every document is still tried after a failure, so results true, false, true
            // answer false and no documents answer true.
            allSent &= await documentSms.SendAsync(task.JobOrderNo, taskDetail, company, product);
        }
        return allSent;
    }
}
