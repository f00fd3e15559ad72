/*
 * Generic wrapper that exposes one Data value of the caller's type T.
 */
namespace valdaRia.Core.Domain.ViewModels.ValdaRiaTone;

public class DataGridDto<T>
{
    public T Data { get; set; }
}
