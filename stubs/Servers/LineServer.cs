// Stand-in for LINE's Messaging API push call: a caller with a channel access token from the
// records pushes one to five messages to a user; it keeps each message and answers with their
// ids. An unknown token is answered 401 and a body without "to" or with no, or more than five,
// messages 400, each with a message saying why.
namespace StandIns;

public class LineServer(LineServer.Records records)
{
    public class Records
    {
        public List<string> ChannelAccessTokens { get; set; } = new();
    }

    public record TextMessage(string Type, string Text);
    public record PushRequest(string To, List<TextMessage> Messages);
    public record Message(string Id, string To, string Type, string Text);

    public List<Message> Messages { get; } = new();

    public void Map(RouteGroupBuilder line)
    {
        line.MapPost("v2/bot/message/push", (PushRequest request, HttpRequest http) =>
        {
            if (!records.ChannelAccessTokens.Any(token => http.Headers.Authorization == "Bearer " + token))
            {
                return Results.Json(new { message = "Authentication failed. Confirm that the access token in the authorization header is valid." }, statusCode: 401);
            }
            if (string.IsNullOrEmpty(request.To) || request.Messages is not { Count: >= 1 and <= 5 })
            {
                return Results.Json(new { message = "The request body has 1 error(s)" }, statusCode: 400);
            }
            lock (Messages)
            {
                var sent = request.Messages.Select((it, i) => new Message((Messages.Count + i + 1).ToString(), request.To, it.Type, it.Text)).ToList();
                Messages.AddRange(sent);
                return Results.Json(new { sentMessages = sent.Select(it => new { id = it.Id }) });
            }
        });
    }
}
