/*
 * Coordinates e-document delivery tasks. Task creation and quantity changes are sent as commands
 * over a mediator bus, while task lookups and type checks go through the e-tax service, with
 * results mapped to view models. RequestResend checks that the job task and its detail exist, then
 * reads the latest email delivery report to pick a path. It either emails the document straight to
 * the buyer, or files a resend request through the e-tax service, first copying the PDF when the
 * detail is more than 14 days old. Either path ends by recording a new delivery report. Document
 * type codes are also mapped to Thai and English names.
 */
using AutoMapper;
using valdaRia.Core.Domain.Commands;
using valdaRia.Core.Domain.Helpers;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.Models;
using valdaRia.Delivery.Domain.Commands.EDocs;
using valdaRia.Delivery.Domain.Interfaces;
using valdaRia.Delivery.Domain.IntegrationEvents;
using valdaRia.Delivery.Domain.Models.Constants;
using valdaRia.Delivery.Domain.Models.TOne;
using valdaRia.Delivery.Domain.ViewModels;
using valdaRia.Domain.Core.Bus;
using valdaRia.Domain.Core.Interfaces;
using valdaRia.Domain.Core.Models;
using valdaRia.Domain.Core.ViewModels;
using EventBus.Abstractions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using TKSLibrary;
using ZonedDateTime;

namespace valdaRia.Delivery.Application.Services
{
    public class EDocAppService : IEDocService
    {
        private readonly IMapper mapper;
        private readonly IJobTaskRepository jobTaskRepository;
        private readonly IJobTaskDetailRepository jobTaskDetailRepository;
        private readonly IEmailDeliveryReportRepository eEmailDeliveryReportRepository;
        private readonly IMediatorHandler Bus;
        private readonly IOptionsSnapshot<AppSettings> appSettingsOptions;
        private readonly IIntegrationEventHandler<CopyFileForEDocIntegrationEvent> copyFileEDocHandler;
        private readonly IProductRepository productRepository;
        private readonly ICompanyRepository companyRepository;
        private readonly IETaxGoToneService valdaRiaToneService;
        private readonly IJobTaskDetailService jobTaskDetailService;
        /// <summary>
        /// Same handler type as Bus. Here Bus carries task commands, and this field only records
        /// delivery reports in RequestResend.
        /// </summary>
        protected readonly IMediatorHandler mediator;

        public EDocAppService(
            IMapper mapper,
            IMediatorHandler bus,
            IJobTaskRepository jobTaskRepository,
            IJobTaskDetailRepository jobTaskDetailRepository,
            IEmailDeliveryReportRepository eEmailDeliveryReportRepository,
            IOptionsSnapshot<AppSettings> appSettingsOptions,
            IIntegrationEventHandler<CopyFileForEDocIntegrationEvent> copyFileEDocHandler,
            IProductRepository productRepository,
            ICompanyRepository companyRepository,
            IETaxGoToneService valdaRiaToneService,
            IJobTaskDetailService jobTaskDetailService,
            IMediatorHandler mediator)
        {
            this.mapper = mapper;
            this.Bus = bus;
            this.jobTaskRepository = jobTaskRepository;
            this.jobTaskDetailRepository = jobTaskDetailRepository;
            this.eEmailDeliveryReportRepository = eEmailDeliveryReportRepository;
            this.appSettingsOptions = appSettingsOptions;
            this.copyFileEDocHandler = copyFileEDocHandler;
            this.productRepository = productRepository;
            this.companyRepository = companyRepository;
            this.valdaRiaToneService = valdaRiaToneService;
            this.jobTaskDetailService = jobTaskDetailService;
            this.mediator = mediator;
        }

        public async Task<bool> CreateTaskByCustomerProductCycle(string customerCode, string productCode, string templateNo, DateTime cycle, DeliveryType type)
        {
            // Drops the time of day so that every call for the same calendar day names the same
            // cycle.
            cycle = cycle.Date;
            return await Bus.SendCommand(new CreateEDocTaskCommand(customerCode, productCode, templateNo, cycle, type));
        }

        public async Task<EDocTaskViewModel> GetTaskByCustomerProductCycle(string customerCode, string productCode, string templateNo, DateTime cycle, DeliveryType type)
        {
            var task = await valdaRiaToneService.GetTaskByCustomerProductCycle(customerCode, productCode, templateNo, cycle, type);
            return mapper.Map<EDocTaskViewModel>(task);
        }


        public Task<bool> UpdateTaskQty(string jobOrderNo, int incrementalQty, string type)
        {
            // incrementalQty is passed on as a change to apply, not a new total. The command task
            // is returned without awaiting it.
            return Bus.SendCommand(new UpdateEDocTaskQtyCommand(jobOrderNo, incrementalQty, type));
        }

        /// <summary>
        /// Returns 1 when the resend was sent or queued and its delivery report recorded, and 0 as
        /// soon as any lookup or send step fails. In the 0 cases no report is written.
        /// </summary>
        public async Task<int> RequestResend(string eTaxNo, string documentNo, EDocResendRequestViewModel model, ISystemUser systemUser)
        {
            var task = await jobTaskRepository.GetByIdAsync(eTaxNo);
            if (task == null)
            {
                return 0;
            }

            // Read without tracking because the detail is only read, both here and in
            // CopyFileToEDocAsync.
            var taskDetail = await jobTaskDetailRepository
                .GetAll().AsNoTracking()
                .FirstOrDefaultAsync(w => w.EtaxNo == eTaxNo && w.DocumentNo == documentNo);
            if (taskDetail == null)
            {
                return 0;
            }

            // Only the most recent report by DateSent decides the path below. Older reports are
            // ignored.
            var emailDeliveryReport = await eEmailDeliveryReportRepository.GetAll()
                .AsNoTracking()
                .Where(it => it.EtaxNo == eTaxNo && it.DocumentNo == documentNo)
                .OrderByDescending(it => it.DateSent).FirstOrDefaultAsync();
            var now = ZonedDateTimeHelper.Now;
            var jobOrderNo = emailDeliveryReport?.JobOrderNo;
            // A latest report with no job order number sends the document directly to the buyer.
            // If there is no report, or it carries a job order, the e-tax resend request path
            // runs. In the direct case jobOrderNo stays null, so the report recorded at the end
            // has no job order.
            if ((emailDeliveryReport != null && emailDeliveryReport.JobOrderNo == null))
            {
                var sendOk = await jobTaskDetailService.SendDocumentToBuyer(eTaxNo, documentNo, model.EmailAddress, resendRequested: true);
                if (!sendOk)
                {
                    return 0;
                }
            }
            else
            {
                // With no delivery report at all, the job order comes from the job task itself.
                jobOrderNo ??= task.JobOrderNo;
                var product = await productRepository.GetProductDetailByCompany(taskDetail.ProductCode, taskDetail.CompanyCode, taskDetail.TemplateNo);

                // This product setting decides how the e-tax detail is keyed: by buyer tax number
                // and document number, or by document number and conversation id. The same choice
                // also controls how CopyFileToEDocAsync overwrites the detail's keys.
                var hasUseBuyerTaxNoAsAccountNoFlag = product.CustomDeliverySetting.HasFlag(CustomDeliverySettings.UseBuyerTaxNoAsAccountNo);
                EDocTaskDetail eDocTaskDetail;
                if (hasUseBuyerTaxNoAsAccountNoFlag)
                {
                    eDocTaskDetail = await valdaRiaToneService.DocTaskDetail(jobOrderNo, taskDetail.BuyerTaxNo, documentNo);
                }
                else
                {
                    eDocTaskDetail = await valdaRiaToneService.DocTaskDetail(jobOrderNo, taskDetail.DocumentNo, taskDetail.ConversationId);
                }

                if (eDocTaskDetail == null)
                {
                    return 0;
                }

                // Copies only when the creation day plus 14 days is still before today. A detail
                // created exactly 14 days ago is not copied, while one created 15 days ago is.
                if (taskDetail.DateCreated.AddDays(14).Date < now.Date)
                {
                    await CopyFileToEDocAsync(taskDetail, jobOrderNo, eDocTaskDetail, product, hasUseBuyerTaxNoAsAccountNoFlag);
                }

                // Uses eDocTaskDetail's AccountNo and DocumentNo after any overwrite done by
                // CopyFileToEDocAsync. RequestByUsername falls back to the requested email address
                // when the system user has no username.
                var addEResendRequestResult = await valdaRiaToneService.InsertEDocResendRequest(new EDocResendRequest
                {
                    AccountNo = eDocTaskDetail.AccountNo,
                    DateRequested = now,
                    DocumentNo = eDocTaskDetail.DocumentNo,
                    EmailAddress = model.EmailAddress,
                    JobOrderNo = jobOrderNo,
                    RequestBy = systemUser.Username,
                    RequestByUsername = string.IsNullOrEmpty(systemUser.Username) ? model.EmailAddress : systemUser.Username,
                    MailServerId = 22
                });
                // A null result from the insert counts as failure, and no delivery report is
                // recorded.
                if (addEResendRequestResult == null)
                {
                    return 0;
                }
            }

            // Runs after both paths succeed, tagged with whatever job order number was resolved,
            // or null.
            await mediator.SendCommand(new AddEmailDeliveryReportCommand(eTaxNo, documentNo, model.EmailAddress, true, jobOrderNo: jobOrderNo));
            return 1;
        }

        /// <summary>
        /// Builds the PDF source path as the base path, then a folder named for the detail's
        /// creation day in yyyyMMdd, then PDF, then the formatted file name. The product's base
        /// path and name format take precedence over the company's, and the name format falls back
        /// to "{{Name}}".
        /// </summary>
        private async Task CopyFileToEDocAsync(JobTaskDetail taskDetail, string jobOrderNo, EDocTaskDetail eDocTaskDetail, Product product, bool hasUseBuyerTaxNoAsAccountNoFlag)
        {
            var company = await companyRepository.GetByCompanyCode(taskDetail.CompanyCode);
            var basePath = product.BasePath ?? company.BasePath;
            var createPath = appSettingsOptions.Value.CreatePath(
                _basePath: basePath,
                folderName: taskDetail.DateCreated.ToString("yyyyMMdd", CultureInfoHelper.CultureInfoEN)
            );
            var pdfNameFormat = product.PdfNameFormat ?? company.PdfNameFormat ?? "{{Name}}";
            var pdfFileName = StringFormatHelper.FormatFileName(pdfNameFormat, taskDetail, pdfDocName: null) + ".pdf";
            var documentFile = System.IO.Path.Combine(createPath, "PDF", pdfFileName);

            // Mutates the caller's eDocTaskDetail, so RequestResend's later resend request uses
            // these overwritten keys rather than the ones returned by the lookup.
            if (hasUseBuyerTaxNoAsAccountNoFlag)
            {
                eDocTaskDetail.AccountNo = taskDetail.BuyerTaxNo;
                eDocTaskDetail.DocumentNo = taskDetail.DocumentNo;
            }
            else
            {
                eDocTaskDetail.DocumentNo = taskDetail.ConversationId;
            }

            // The copied file is named after the conversation id, whatever name pattern was used
            // to locate the source PDF.
            await copyFileEDocHandler.Handle(new CopyFileForEDocIntegrationEvent(
                    jobOrderNo: jobOrderNo,
                    accountNo: eDocTaskDetail.AccountNo,
                    documentNo: eDocTaskDetail.DocumentNo,
                    eTaxNo: taskDetail.EtaxNo,
                    jobTaskDetailDocNo: taskDetail.DocumentNo,
                    documentFile: documentFile,
                    pdfName: taskDetail.ConversationId + ".pdf"
            ));
        }

        /// <summary>
        /// Codes are matched exactly as strings, so "080" does not match "80". Any unlisted code
        /// yields an empty string.
        /// </summary>
        public string GetDocumentName(string documentType)
        {
            return documentType switch
            {
                "380" => "ใบแจ้งหนี้",
                "388" => "ใบกำกับภาษี",
                "80" => "ใบเพิ่มหนี้",
                "81" => "ใบลดหนี้",
                "T01" => "ใบรับ",
                "T02" => "ใบแจ้งหนี้/ใบกำกับภาษี",
                "T03" => "ใบเสร็จรับเงิน/ใบกำกับภาษี",
                "T04" => "ใบส่งของ/ใบกำกับภาษี",
                "T05" => "ใบกำกับภาษีอย่างย่อ",
                "T06" => "ใบเสร็จรับเงิน/ใบกำกับภาษีอย่างย่อ",
                "T07" => "ใบแจ้งยกเลิก",
                _ => ""
            };
        }

        public string GetDocumentNameEN(string documentType)
        {
            // Unlike the Thai version, unknown codes fall back to the generic "Document" rather
            // than an empty string.
            return documentType switch
            {
                "380" => "Invoice",
                "388" => "Tax Invoice",
                "80" => "Debit Note",
                "81" => "Credit Note",
                "T01" => "Receipt",
                "T02" => "Invoice/Tax Invoice",
                "T03" => "Receipt/Tax Invoice",
                "T04" => "Delivery order/Tax Invoice",
                "T05" => "Abbreviated Tax Invoice",
                "T06" => "Receipt/Abbreviated Tax Invoice",
                "T07" => "Cancellation Note",
                _ => "Document"
            };
        }


        public Task<bool> IsMatchTaskTypeId(string jobOrderNo, DeliveryType type)
        {
            // Delegates to the e-tax service without any local check.
            return valdaRiaToneService.DocTaskMatchType(jobOrderNo, type);
        }
    }
}
