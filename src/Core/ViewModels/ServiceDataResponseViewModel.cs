/*
 * Base response whose only member is a status; the OpenApi response extends it.
 */
namespace valdaRia.Core.Domain.ViewModels;

public class ServiceDataResponseViewModel
{
    public ServiceResponseStatusViewModel Status { get; set; }
}
