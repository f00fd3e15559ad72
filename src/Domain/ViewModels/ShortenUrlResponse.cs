/*
 * Carries one string, the short URL, and nothing else.
 */
namespace valdaRia.Delivery.Domain.ViewModels;

public class ShortenUrlResponse
{
    public string ShortUrl { get; set; }
}
