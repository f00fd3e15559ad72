// Stand-in for webhook receivers: records every post to a receiver name. The "failures" query
// value of the receiver's URL tells it how many first posts to answer with 500 before it answers
// 200, so retries can be seen.
namespace StandIns;

public class HooksServer
{
    public record Post(string Receiver, string Body, int Status);

    public List<Post> Posts { get; } = new();

    public void Map(RouteGroupBuilder hooks)
    {
        hooks.MapPost("{receiver}", async (string receiver, int? failures, HttpRequest request) =>
        {
            var body = await new StreamReader(request.Body).ReadToEndAsync();
            lock (Posts)
            {
                var status = Posts.Count(it => it.Receiver == receiver) < (failures ?? 0) ? 500 : 200;
                Posts.Add(new Post(receiver, body, status));
                return Results.Text(status == 200 ? "received" : "failed", statusCode: status);
            }
        });
    }
}
