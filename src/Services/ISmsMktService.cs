/*
 * Describes SMS marketing access: an enabled flag, sending a message, and fetching delivery
 * reports for a transaction id.
 */
using valdaRia.Delivery.Domain.Models.SmsMkt;

namespace valdaRia.Delivery.Application.Services;

public interface ISmsMktService
{
    bool IsEnabled { get; }

    Task<SmsMktResponse<SmsMktSendMessageResponse>> SendMessageAsync(SmsMktSendMessage message);

    Task<SmsMktResponse<List<SmsMktGetDeliveryReportResponse>>> GetDeliveryReportAsync(string transactionId);
}
