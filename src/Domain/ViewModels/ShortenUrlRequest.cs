/*
 * Carries a URL and a title, both plain strings.
 */
namespace valdaRia.Delivery.Domain.ViewModels;

public class ShortenUrlRequest
{
    public string Url { get; set; }
    public string Title { get; set; }
}
