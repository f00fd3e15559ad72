/*
 * Client of the Welsatix service: visitor data for a client id, task creation, and customer lookup
 * by customer code. The last two accept a cancellation token.
 */
using valdaRia.Delivery.Domain.ViewModels.Welsatix;
using valdaRia.Domain.Core.Dtos;

namespace valdaRia.Delivery.Domain.Interfaces.Welsatix;

public interface IWelsatixService
{
    Task<VisitorDataCrispSolrabexDto> GetVisitorDataAsync(int clientId);

    Task<WelsatixCreateTasksResponseDto> CreateTaskAsync(WelsatixCreationTaskDto creationDto, CancellationToken cancellationToken);

    Task<WelsatixCustomerResponseDto> GetCustomerByCustomerCode(string customerCode, CancellationToken cancellationToken);
}
