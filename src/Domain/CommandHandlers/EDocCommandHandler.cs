/*
 * Serves the EDoc commands through MediatR by calling the document API. Creating a task first
 * checks for an existing one with the same customer, product, template, cycle and type. Adding
 * details reads the job task's named finished documents, maps each one to an EDoc detail and sets
 * its numbers from the product flag. It then inserts, in one call, only the details the task does
 * not hold yet. Status and quantity updates are passed straight to the API.
 */
using AutoMapper;
using MediatR;
using Microsoft.EntityFrameworkCore;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Delivery.Domain.Commands.EDocs;
using valdaRia.Delivery.Domain.Interfaces;
using valdaRia.Delivery.Domain.Models.TOne;
using valdaRia.Delivery.Domain.ViewModels;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Delivery.Domain.CommandHandlers;

/// <summary>
/// Keeps the EDoc tasks of the document API: one task per customer, product, template, cycle and
/// delivery type, its details, its quantity and its details' status.
/// </summary>
public class EDocCommandHandler :
    IRequestHandler<AddEDocTaskDetailCommand, bool>,
    IRequestHandler<CreateEDocTaskCommand, bool>,
    IRequestHandler<UpdateEDocTaskDetailStatusCommand, bool>,
    IRequestHandler<UpdateEDocTaskQtyCommand, bool>
{
    private readonly IETaxGoToneService valdaRiaToneService;
    private readonly IJobTaskDetailRepository jobTaskDetailRepository;
    private readonly IProductRepository productRepository;
    private readonly IMapper mapper;

    public EDocCommandHandler(IETaxGoToneService valdaRiaToneService, IJobTaskDetailRepository jobTaskDetailRepository, IProductRepository productRepository, IMapper mapper)
    {
        this.valdaRiaToneService = valdaRiaToneService;
        this.jobTaskDetailRepository = jobTaskDetailRepository;
        this.productRepository = productRepository;
        this.mapper = mapper;
    }

    /// <summary>
    /// A task that already exists counts as created.
    /// </summary>
    public async Task<bool> Handle(CreateEDocTaskCommand request, CancellationToken cancellationToken)
    {
        // Checked first so that a repeated command does not create a second task for the same five
        // keys.
        if (await valdaRiaToneService.GetTaskByCustomerProductCycle(request.CustomerCode, request.ProductCode, request.TemplateNo, request.Cycle, request.Type) != null)
        {
            return true;
        }

        // The job order number and EDoc product code are generated only here, after the existence
        // check, because the initializer runs when the task is built; the two calls are awaited in
        // order.
        var task = await valdaRiaToneService.InsertEDocTask(new EDocTask
        {
            JobOrderNo = await valdaRiaToneService.EDocGenerateJobOrderNo(),
            CustomerCode = request.CustomerCode,
            ProductCode = request.ProductCode,
            EDocProductCode = await valdaRiaToneService.GenerateProductCode(request.ProductCode, request.TemplateNo, request.Type),
            TemplateNo = request.TemplateNo,
            Cycle = request.Cycle,
            TypeId = (int)request.Type
        });
        // A null from the API means the insert failed.
        return task != null;
    }

    /// <summary>
    /// Adds the job task's named finished documents that the EDoc task does not hold yet. With the
    /// product's UseBuyerTaxNoAsAccountNo flag, the account number is the buyer's tax number and
    /// the document number the document's own; otherwise they are the document number and the
    /// conversation id.
    /// </summary>
    public async Task<bool> Handle(AddEDocTaskDetailCommand request, CancellationToken cancellationToken)
    {
        // Only documents that are both named in the command and finished are taken; names that are
        // absent or not finished are skipped without error.
        var taskDetails = await jobTaskDetailRepository.GetAll().AsNoTracking()
            .Where(it => it.EtaxNo == request.EtaxNo && it.StatusId == 9999 && request.DocumentNos.Contains(it.DocumentNo))
            .ToListAsync(cancellationToken);

        var eDocTaskDetails = new List<EDocTaskDetail>();
        foreach (var taskDetail in taskDetails)
        {
            // Maps in two steps, through EDocTaskDetailViewModel, so maps for both pairs must be
            // configured.
            var eDocTaskDetail = mapper.Map<EDocTaskDetail>(mapper.Map<EDocTaskDetailViewModel>(taskDetail));
            // Every detail belongs to the task named by the command, whatever value the mapping
            // set.
            eDocTaskDetail.JobOrderNo = request.JobOrderNo;
            var product = await productRepository.GetProductDetailByCompany(taskDetail.ProductCode, taskDetail.CompanyCode, taskDetail.TemplateNo);
            // A product that is not found counts as the flag being off, because null == true is
            // false.
            if (product?.CustomDeliverySetting.HasFlag(CustomDeliverySettings.UseBuyerTaxNoAsAccountNo) == true)
            {
                eDocTaskDetail.AccountNo = taskDetail.BuyerTaxNo;
                eDocTaskDetail.DocumentNo = taskDetail.DocumentNo;
            }

            // Checked against what the task already stores, so sending the same documents again
            // adds nothing.
            if (!await valdaRiaToneService.DocTaskAnyDetail(request.JobOrderNo, eDocTaskDetail.AccountNo, eDocTaskDetail.DocumentNo))
            {
                eDocTaskDetails.Add(eDocTaskDetail);
            }
        }

        // With nothing new the API is not called and the result is true; otherwise the result is
        // true only if the insert returns non-null.
        return !eDocTaskDetails.Any() || await valdaRiaToneService.InsertTaskDetail(eDocTaskDetails) != null;
    }

    public Task<bool> Handle(UpdateEDocTaskDetailStatusCommand request, CancellationToken cancellationToken)
    {
        // Returns the API's own result; the command's three values are copied into the dto
        // unchanged.
        return valdaRiaToneService.UpdateStatusTaskByAccountNoAsync(request.JobOrderNo,
            new UpdateTaskByAccountNoDto { AccountNo = request.AccountNo, DocumentNo = request.DocumentNo, StatusId = request.StatusId });
    }

    public Task<bool> Handle(UpdateEDocTaskQtyCommand request, CancellationToken cancellationToken)
    {
        // Forwards the quantity and type as given and returns the API's result.
        return valdaRiaToneService.UpdateTotalQtyTaskAsync(request.JobOrderNo,
            new UpdateTotalQtyTaskDto { IncrementalQty = request.IncrementalQty, Type = request.Type });
    }
}
