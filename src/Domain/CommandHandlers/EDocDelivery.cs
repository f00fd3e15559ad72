using EventBus.Abstractions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using valdaRia.Core.Domain.Helpers;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.Models;
using valdaRia.Delivery.Domain.Commands.EDocs;
using valdaRia.Delivery.Domain.IntegrationEvents;
using valdaRia.Delivery.Domain.Interfaces;
using valdaRia.Delivery.Domain.Models.Constants;
using valdaRia.Domain.Core.Bus;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Delivery.Domain.CommandHandlers;

/// <summary>
/// What the print, e-mail and SMS deliveries share: a job task's finished documents are handed to
/// the EDoc task of the delivery type for the task's customer, product, template and cycle.
/// </summary>
public class EDocDelivery
{
    private readonly IMediatorHandler bus;
    private readonly IJobTaskRepository jobTaskRepository;
    private readonly IJobTaskDetailRepository jobTaskDetailRepository;
    private readonly ICompanyRepository companyRepository;
    private readonly IProductRepository productRepository;
    private readonly IEDocService eDocService;
    private readonly IETaxGoToneService valdaRiaToneService;
    private readonly IOptions<AppSettings> appSettingsOptions;
    private readonly IIntegrationEventHandler<CopyFileForEDocIntegrationEvent> copyFileEDocHandler;

    public EDocDelivery(
        IMediatorHandler bus,
        IJobTaskRepository jobTaskRepository,
        IJobTaskDetailRepository jobTaskDetailRepository,
        ICompanyRepository companyRepository,
        IProductRepository productRepository,
        IEDocService eDocService,
        IETaxGoToneService valdaRiaToneService,
        IOptions<AppSettings> appSettingsOptions,
        IIntegrationEventHandler<CopyFileForEDocIntegrationEvent> copyFileEDocHandler)
    {
        this.bus = bus;
        this.jobTaskRepository = jobTaskRepository;
        this.jobTaskDetailRepository = jobTaskDetailRepository;
        this.companyRepository = companyRepository;
        this.productRepository = productRepository;
        this.eDocService = eDocService;
        this.valdaRiaToneService = valdaRiaToneService;
        this.appSettingsOptions = appSettingsOptions;
        this.copyFileEDocHandler = copyFileEDocHandler;
    }

    /// <summary>
    /// Creates the EDoc task unless it exists, adds to it the documents that canDeliver accepts
    /// and that it does not hold yet, and counts those into its quantity; only those are handed
    /// back. Gives null when the job task or its deliverable documents are missing or a step fails.
    /// </summary>
    public async Task<EDocTaskDelivery> DeliverThroughEDocTaskAsync(string etaxNo, DeliveryType type, Func<JobTaskDetail, Company, Product, Task<bool>> canDeliver)
    {
        var task = await jobTaskRepository.GetByIdAsync(etaxNo);
        var taskDetails = await jobTaskDetailRepository.GetAll().AsNoTracking().Where(it => it.EtaxNo == etaxNo && it.StatusId == 9999).ToListAsync();
        if (task == null || !taskDetails.Any())
        {
            return null;
        }

        var templateNo = taskDetails[0].TemplateNo;
        var company = await companyRepository.GetByCompanyCode(task.CompanyCode);
        var product = await productRepository.GetProductDetailByCompany(task.ProductCode, task.CompanyCode, templateNo);
        var deliverable = new List<JobTaskDetail>();
        foreach (var taskDetail in taskDetails)
        {
            if (await canDeliver(taskDetail, company, product))
            {
                deliverable.Add(taskDetail);
            }
        }

        var cycle = (task.DateCycle ?? taskDetails[0].DateCreated).Date;
        if (!deliverable.Any() || !await eDocService.CreateTaskByCustomerProductCycle(task.CompanyCode, task.ProductCode, templateNo, cycle, type))
        {
            return null;
        }

        var jobOrderNo = (await eDocService.GetTaskByCustomerProductCycle(task.CompanyCode, task.ProductCode, templateNo, cycle, type)).JobOrderNo;
        var added = new List<JobTaskDetail>();
        foreach (var taskDetail in deliverable)
        {
            var (accountNo, documentNo) = EDocNumbers(product, taskDetail);
            if (!await valdaRiaToneService.DocTaskAnyDetail(jobOrderNo, accountNo, documentNo))
            {
                added.Add(taskDetail);
            }
        }

        if (!await bus.SendCommand(new AddEDocTaskDetailCommand(jobOrderNo, etaxNo, added.Select(it => it.DocumentNo).ToList())) || !await eDocService.UpdateTaskQty(jobOrderNo, added.Count, type.ToString()))
        {
            return null;
        }

        return new EDocTaskDelivery(jobOrderNo, added, company, product);
    }

    /// <summary>
    /// Whether the document's PDF is in its output folder, for the deliveries that copy it.
    /// </summary>
    public Task<bool> HasPdfAsync(JobTaskDetail taskDetail, Company company, Product product)
    {
        return Task.FromResult(File.Exists(appSettingsOptions.Value.GetPdfFile(company, product, taskDetail)));
    }

    /// <summary>
    /// Copies the document's PDF into the EDoc task's folder under the numbers its EDoc detail
    /// carries (see EDocCommandHandler).
    /// </summary>
    public Task CopyPdfAsync(EDocTaskDelivery delivery, JobTaskDetail taskDetail)
    {
        var (accountNo, documentNo) = EDocNumbers(delivery.Product, taskDetail);
        return copyFileEDocHandler.Handle(new CopyFileForEDocIntegrationEvent(
            jobOrderNo: delivery.JobOrderNo,
            accountNo: accountNo,
            documentNo: documentNo,
            eTaxNo: taskDetail.EtaxNo,
            jobTaskDetailDocNo: taskDetail.DocumentNo,
            documentFile: appSettingsOptions.Value.GetPdfFile(delivery.Company, delivery.Product, taskDetail),
            pdfName: taskDetail.ConversationId + ".pdf"));
    }

    private static (string AccountNo, string DocumentNo) EDocNumbers(Product product, JobTaskDetail taskDetail)
    {
        return product?.CustomDeliverySetting.HasFlag(CustomDeliverySettings.UseBuyerTaxNoAsAccountNo) == true
            ? (taskDetail.BuyerTaxNo, taskDetail.DocumentNo)
            : (taskDetail.DocumentNo, taskDetail.ConversationId);
    }
}

public record EDocTaskDelivery(string JobOrderNo, List<JobTaskDetail> TaskDetails, Company Company, Product Product);
