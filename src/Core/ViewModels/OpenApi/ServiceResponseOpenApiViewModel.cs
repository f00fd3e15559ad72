/*
 * Response that adds untyped Data and Result payloads to the inherited Status.
 */
namespace valdaRia.Core.Domain.ViewModels.OpenApi;

public class ServiceResponseOpenApiViewModel : ServiceDataResponseViewModel
{
    public object Data { get; set; }
    public object Result { get; set; }
}
