/*
 * Wraps a typed Data payload together with a status object.
 */
using valdaRia.Core.Domain.ViewModels;

namespace valdaRia.Domain.Core.Interfaces;

public class ServiceResponseViewModel<T>
{
    public T Data { get; set; }
    public ServiceResponseStatusViewModel Status { get; set; }
}
