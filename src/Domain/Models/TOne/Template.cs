/*
 * Carries one template body string and no other field.
 */
namespace valdaRia.Delivery.Domain.Models.TOne;

public class Template
{
    public string Body { get; set; }
}
