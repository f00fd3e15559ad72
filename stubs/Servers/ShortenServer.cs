// Stand-in for the link shortener: for a caller with the key in the records it stores a long URL
// under a new short code and answers with the short link, which redirects to the long URL.
namespace StandIns;

public class ShortenServer(ShortenServer.Records records)
{
    public class Records
    {
        public string Key { get; set; }
    }

    public record ShortenRequest(string Url, string Title);

    public Dictionary<string, ShortenRequest> Links { get; } = new();

    public void Map(RouteGroupBuilder shorten)
    {
        shorten.MapPost("generate", (string code, ShortenRequest body, HttpRequest request) =>
        {
            if (code != records.Key)
            {
                return Results.Unauthorized();
            }
            if (!Uri.TryCreate(body.Url, UriKind.Absolute, out _))
            {
                return Results.BadRequest(new { message = "Invalid URL" });
            }
            lock (Links)
            {
                var shortCode = Convert.ToString(Links.Count + 1, 16).PadLeft(6, '0');
                Links[shortCode] = body;
                return Results.Ok(new { shortUrl = $"{request.Scheme}://{request.Host}/shorten/{shortCode}" });
            }
        });

        shorten.MapGet("{shortCode}", (string shortCode) =>
        {
            lock (Links)
            {
                return Links.TryGetValue(shortCode, out var link) ? Results.Redirect(link.Url) : Results.NotFound();
            }
        });
    }
}
