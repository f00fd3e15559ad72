/*
 * Returns a shortened form of a URL, given a title for it.
 */
namespace valdaRia.Delivery.Domain.Interfaces;

public interface IShortenUrlService
{
    Task<string> GenerateShortenUrl(string url, string title);
}
