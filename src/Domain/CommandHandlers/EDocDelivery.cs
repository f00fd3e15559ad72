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
    private readonly IOptions<AppSettings> appSettingsOptions;
    private readonly IIntegrationEventHandler<CopyFileForEDocIntegrationEvent> copyFileEDocHandler;

    public EDocDelivery(
        IMediatorHandler bus,
        IJobTaskRepository jobTaskRepository,
        IJobTaskDetailRepository jobTaskDetailRepository,
        ICompanyRepository companyRepository,
        IProductRepository productRepository,
        IEDocService eDocService,
        IOptions<AppSettings> appSettingsOptions,
        IIntegrationEventHandler<CopyFileForEDocIntegrationEvent> copyFileEDocHandler)
    {
        this.bus = bus;
        this.jobTaskRepository = jobTaskRepository;
        this.jobTaskDetailRepository = jobTaskDetailRepository;
        this.companyRepository = companyRepository;
        this.productRepository = productRepository;
        this.eDocService = eDocService;
        this.appSettingsOptions = appSettingsOptions;
        this.copyFileEDocHandler = copyFileEDocHandler;
    }

    /// <summary>
    /// Creates the EDoc task unless it exists, adds the documents to it and counts them into its
    /// quantity. Gives null when the job task or its finished documents are missing or a step
    /// fails.
    /// </summary>
    public async Task<EDocTaskDelivery> DeliverThroughEDocTaskAsync(string etaxNo, DeliveryType type)
    {
        var task = await jobTaskRepository.GetByIdAsync(etaxNo);
        var taskDetails = await jobTaskDetailRepository.GetAll().AsNoTracking().Where(it => it.EtaxNo == etaxNo && it.StatusId == 9999).ToListAsync();
        if (task == null || !taskDetails.Any())
        {
            return null;
        }

        var templateNo = taskDetails[0].TemplateNo;
        var cycle = (task.DateCycle ?? taskDetails[0].DateCreated).Date;
        if (!await eDocService.CreateTaskByCustomerProductCycle(task.CompanyCode, task.ProductCode, templateNo, cycle, type))
        {
            return null;
        }

        var jobOrderNo = (await eDocService.GetTaskByCustomerProductCycle(task.CompanyCode, task.ProductCode, templateNo, cycle, type)).JobOrderNo;
        if (!await bus.SendCommand(new AddEDocTaskDetailCommand(jobOrderNo, etaxNo)) || !await eDocService.UpdateTaskQty(jobOrderNo, taskDetails.Count, type.ToString()))
        {
            return null;
        }

        return new EDocTaskDelivery(jobOrderNo, taskDetails,
            await companyRepository.GetByCompanyCode(task.CompanyCode),
            await productRepository.GetProductDetailByCompany(task.ProductCode, task.CompanyCode, templateNo));
    }

    /// <summary>
    /// Copies the document's PDF into the EDoc task's folder under the numbers its EDoc detail
    /// carries (see EDocCommandHandler).
    /// </summary>
    public Task CopyPdfAsync(EDocTaskDelivery delivery, JobTaskDetail taskDetail)
    {
        var useBuyerTaxNo = delivery.Product?.CustomDeliverySetting.HasFlag(CustomDeliverySettings.UseBuyerTaxNoAsAccountNo) == true;
        return copyFileEDocHandler.Handle(new CopyFileForEDocIntegrationEvent(
            jobOrderNo: delivery.JobOrderNo,
            accountNo: useBuyerTaxNo ? taskDetail.BuyerTaxNo : taskDetail.DocumentNo,
            documentNo: useBuyerTaxNo ? taskDetail.DocumentNo : taskDetail.ConversationId,
            eTaxNo: taskDetail.EtaxNo,
            jobTaskDetailDocNo: taskDetail.DocumentNo,
            documentFile: appSettingsOptions.Value.GetPdfFile(delivery.Company, delivery.Product, taskDetail),
            pdfName: taskDetail.ConversationId + ".pdf"));
    }
}

public record EDocTaskDelivery(string JobOrderNo, List<JobTaskDetail> TaskDetails, Company Company, Product Product);
