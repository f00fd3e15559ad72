/*
 * Response status as a code and a description, both plain strings.
 */
namespace valdaRia.Core.Domain.ViewModels;

public class ServiceResponseStatusViewModel
{
    public string Code { get; set; }
    public string Description { get; set; }
}
