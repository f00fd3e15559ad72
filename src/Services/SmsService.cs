/*
 * Sends single SMS messages through the gateway and later fills in their delivery results.
 * SendMessage checks the phone validity flag, whether the gateway is enabled, the remaining credit
 * and the message's credit cost, then stores a report row through the tone service for every
 * outcome. GetReportIncomplete and UpdateSmsResult both find job orders whose delivery reports are
 * not finished and load their SMS report rows. UpdateSmsResult then polls the gateway for each
 * row, saves any final status and publishes a command on the bus.
 */
using valdaRia.Core.Domain.Commands;
using valdaRia.Delivery.Domain.Interfaces;
using valdaRia.Delivery.Domain.Models.Constants;
using valdaRia.Delivery.Domain.Models.SmsMkt;
using valdaRia.Core.Domain.Models.Enums;
using valdaRia.Delivery.Domain.Models.TOne;
using valdaRia.Domain.Core.Bus;
using valdaRia.Domain.Core.Extensions;
using valdaRia.Domain.Core.Interfaces;
using valdaRia.Domain.Core.Models;
using Exceptionless;
using Microsoft.EntityFrameworkCore;
using ZonedDateTime;
using System.Text.RegularExpressions;

namespace valdaRia.Delivery.Application.Services;

public class SmsService : ISmsService
{
    private readonly ISmsMktService smsMktService;
    protected readonly IMediatorHandler Bus;
    private readonly IETaxGoToneService valdaRiaToneService;
    private readonly ValdaRiaDbContext valdaRiaDbContext;

    public SmsService(IMediatorHandler bus, ISmsMktService smsMktService, IETaxGoToneService valdaRiaToneService, ValdaRiaDbContext valdaRiaDbContext)
    {
        this.Bus = bus;
        this.smsMktService = smsMktService;
        this.valdaRiaToneService = valdaRiaToneService;
        this.valdaRiaDbContext = valdaRiaDbContext;
    }

    /// <summary>
    /// Always writes a report row, even on failure; returns that row as stored, or null when it
    /// cannot be stored.
    /// </summary>
    public async Task<EDocSmsreport> SendMessage(bool isValidate, string jobOrderNo, string documentNo, string conversationId, string telephoneNumber, string senderName, string message)
    {
        var eDocSmsReport = new EDocSmsreport()
        {
            JobOrderNo = jobOrderNo,
            AccountNo = documentNo,
            DocumentNo = conversationId,
            IsSentByAuto = true,
            TelNo = telephoneNumber,
            DateSent = ZonedDateTimeHelper.Now,
            SentBy = "valdaRiaSystem",
        };

        // isOK is set only after the gateway accepts the message; every other path leaves a fixed
        // Thai failure text in messageResult.
        var isOK = false;
        var messageResult = string.Empty;
        if (isValidate)    
        {
            if (smsMktService.IsEnabled)
            {
                // GetCreditRemain yields Int32.MaxValue, so this check and the credit comparison
                // below pass for any message.
                int creditRemain = await GetCreditRemain();
                if (creditRemain > -1)
                {
                    // The credit cost is estimated from message length. For example, a
                    // 200-character Thai message costs 3 credits and a 200-character English one
                    // costs 2.
                    if (CheckCreditMessage(message) <= creditRemain)
                    {
                        var response = await smsMktService.SendMessageAsync(new SmsMktSendMessage
                        {
                            Message = message,
                            Phone = telephoneNumber,
                            Sender = senderName
                        });
                        if (response.IsSuccess)
                        {
                            eDocSmsReport.TransactionId = response.Result!.TransactionId;
                            eDocSmsReport.Credit = response.Result!.UsedCredit;
                            isOK = true;
                        }
                        else
                        {
                            messageResult = response.Detail;
                        }
                    }
                    else
                    {
                        messageResult = "Credit ไม่พอ";
                    }
                }
                else
                {
                    messageResult = "ตรวจสอบ Credit ไม่สำเร็จ";
                }
            }
            else
            {
                messageResult = "เชื่อมต่อไม่สำเร็จ";
            }
            
        }
        else
        {
            messageResult = "หมายเลขโทรศัพท์ไม่ถูกต้อง";
        }

        // Failure rows get an empty transaction id, zero credit and the result time;
        // UpdateSmsResult skips rows with an empty transaction id.
        if (!isOK)
        {
            eDocSmsReport.TransactionId = string.Empty;
            eDocSmsReport.Result = messageResult;
            eDocSmsReport.DateResult = ZonedDateTimeHelper.Now;
            eDocSmsReport.Credit = 0;
            eDocSmsReport.IsSuccess = false;
        }

        var updateSms = await valdaRiaToneService.InsertSmsReport(eDocSmsReport);
        return updateSms;
    }

    /// <summary>
    /// Returns -1 when the gateway is disabled. Otherwise it returns the number of reports that
    /// reached a final status and were both saved and announced.
    /// </summary>
    public async Task<int> UpdateSmsResult()
    {
        if (!smsMktService.IsEnabled)
            return -1;

        int count = 0;
        // Only job orders with a non-null number and a status below Finished are considered, and
        // Distinct keeps each job number once.
        var listJobNoIncomplete = await valdaRiaDbContext.SmsdeliveryReports
            .Where(it => it.JobOrderNo != null && it.StatusId < SmsDeliveryReportStatus.Finished)
            .Select(it => it.JobOrderNo).Distinct().ToListAsync();
        var listReportIncomplete = await valdaRiaToneService.GetSmsReportIncomplete(listJobNoIncomplete);

        // Each report is handled in its own try block, so one failure is logged and the loop goes
        // on.
        foreach (var report in listReportIncomplete)
        {
            try
            {
                if (string.IsNullOrEmpty(report.TransactionId))
                {
                    continue;
                }
                var result = await smsMktService.GetDeliveryReportAsync(report.TransactionId);
                if (result.IsSuccess)
                {
                    // The delivery report can list several phones, so the entry matching this
                    // report's number is used; a report with no match is left for a later run.
                    var detail = result.Result!.Find(it => it.Phone == report.TelNo);
                    if (detail == null)
                    {
                        continue;
                    }
                    // Pending results are left unchanged so the next call checks them again.
                    if(detail.Status == SmsMktDeliveryStatus.Pending)
                    {
                        continue;
                    }
                    // Only Delivered counts as success; Undeliverable, Blocked, Expired and any
                    // other final status count as failure.
                    report.IsSuccess = detail.Status == SmsMktDeliveryStatus.Delivered;
                    report.Result = GetDeliveryStatusText(detail.Status);
                    report.Credit = detail.Credit;
                    report.DateResult = ZonedDateTimeHelper.Now;

                    var updateSms = await valdaRiaToneService.UpdateSmsReport(report);
                    // If the update returns null, no command is sent and the report is not
                    // counted.
                    if (updateSms == null)
                    {
                        continue;
                    }

                    // IsSuccess always has a value here because it was set a few lines above.
                    await Bus.SendCommand(new UpdateSmsDeliveryReportCommand(
                        report.JobOrderNo,
                        report.AccountNo,
                        report.DocumentNo,
                        report.TelNo,
                        report.IsSuccess.Value,
                        report.Result
                        ));

                    count++;
                }

            }
            catch (Exception ex)
            {
                ex.ToExceptionless().Submit();
            }
        }

        return count;
    }

    /// <summary>
    /// Uses the same selection as UpdateSmsResult, but without the gateway check or polling.
    /// </summary>
    public async Task<List<EDocSmsreport>> GetReportIncomplete()
    {
        var listJobNoIncomplete = await valdaRiaDbContext.SmsdeliveryReports
            .Where(it => it.JobOrderNo != null && it.StatusId < SmsDeliveryReportStatus.Finished)
            .Select(it => it.JobOrderNo).Distinct().ToListAsync();
        return await valdaRiaToneService.GetSmsReportIncomplete(listJobNoIncomplete);
    }
    
    /// <summary>
    /// A single Thai character anywhere makes the whole message priced with the shorter Thai part
    /// sizes.
    /// </summary>
    private int CheckCreditMessage(string message)
    {
        if (Regex.IsMatch(message, @"[ก-๛]+"))
        {
	        return CheckCreditMessageTh(message);
        }

        return CheckCreditMessageEn(message);
    }
    
    private static Task<int> GetCreditRemain()
    {
	    return Task.FromResult(Int32.MaxValue);
    }

    /// <summary>
    /// One credit covers up to 160 characters, two credits up to 306, and each further credit adds
    /// 153; anything over 1377 is capped at 10.
    /// </summary>
    private static int CheckCreditMessageEn(string message)
    {
	    if (message.Length <= 160)
	    {
		    return 1;
	    }
	    else if (message.Length <= 306)
	    {
		    return 2;
	    }
	    else if (message.Length <= 459)
	    {
		    return 3;
	    }
	    else if (message.Length <= 612)
	    {
		    return 4;
	    }
	    else if (message.Length <= 765)
	    {
		    return 5;
	    }
	    else if (message.Length <= 918)
	    {
		    return 6;
	    }
	    else if (message.Length <= 1071)
	    {
		    return 7;
	    }
	    else if (message.Length <= 1224)
	    {
		    return 8;
	    }
	    else if (message.Length <= 1377)
	    {
		    return 9;
	    }
	    else
	    {
		    return 10;
	    }
    }
    
    /// <summary>
    /// One credit covers up to 70 characters, two credits up to 134, and each further credit adds
    /// 67; anything over 603 is capped at 10.
    /// </summary>
    private static int CheckCreditMessageTh(string message)
    {
	    if (message.Length <= 70)
	    {
		    return 1;
	    }
	    else if (message.Length <= 134)
	    {
		    return 2;
	    }
	    else if (message.Length <= 201)
	    {
		    return 3;
	    }
	    else if (message.Length <= 268)
	    {
		    return 4;
	    }
	    else if (message.Length <= 335)
	    {
		    return 5;
	    }
	    else if (message.Length <= 402)
	    {
		    return 6;
	    }
	    else if (message.Length <= 469)
	    {
		    return 7;
	    }
	    else if (message.Length <= 536)
	    {
		    return 8;
	    }
	    else if (message.Length <= 603)
	    {
		    return 9;
	    }
	    else
	    {
		    return 10;
	    }
    }

    /// <summary>
    /// Pending maps to null. The default arm gives the delivered text both for Delivered and for
    /// any value not listed.
    /// </summary>
    private static string? GetDeliveryStatusText(SmsMktDeliveryStatus status)
    {
	    return status switch
	    {
		    SmsMktDeliveryStatus.Pending => null,
		    SmsMktDeliveryStatus.Undeliverable => "ไม่ถึงมือถือ",
		    SmsMktDeliveryStatus.Blocked => "ถูกปิดกั้น",
		    SmsMktDeliveryStatus.Expired => "พยายามส่งจนยุติการส่ง",
		    _ => "ถึงมือถือแล้ว"
	    };
    }
}
