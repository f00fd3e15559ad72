/*
 * Sends an SMS for a job order's document and returns its EDocSmsreport row. It also updates SMS
 * results and lists the reports not yet complete.
 */
using valdaRia.Delivery.Domain.Models.TOne;

namespace valdaRia.Delivery.Domain.Interfaces;

public interface ISmsService
{
    Task<EDocSmsreport> SendMessage(bool isValidate, string jobOrderNo, string documentNo, string conversationId, string telephoneNumber, string senderName, string message);

    Task<int> UpdateSmsResult();

    Task<List<EDocSmsreport>> GetReportIncomplete();
}
