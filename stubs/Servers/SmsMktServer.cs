// Stand-in for the SMS gateway: sends messages, charging credits by length, and reports their
// delivery. The handset states in the records decide a message's delivery status; a number not
// listed there is delivered. Requests must carry the api_key and secret_key the records name.
using System.Text.RegularExpressions;

namespace StandIns;

public class SmsMktServer(SmsMktServer.Records records)
{
    public class Records
    {
        public string ApiKey { get; set; }
        public string ApiSecret { get; set; }
        public Dictionary<string, string> Handsets { get; set; } = new();
    }

    public record SendRequest(string Message, string Phone, string Sender);
    public record ReportRequest(string TransactionId);
    public record Message(string TransactionId, string Phone, string Sender, string Text, int Credit);

    public List<Message> Messages { get; } = new();

    public void Map(RouteGroupBuilder smsMkt)
    {
        smsMkt.AddEndpointFilter(async (context, next) =>
            context.HttpContext.Request.Headers["api_key"] == records.ApiKey && context.HttpContext.Request.Headers["secret_key"] == records.ApiSecret
                ? await next(context)
                : Results.Json(new { code = "401", detail = "Unauthorized" }, statusCode: 401));

        smsMkt.MapPost("api/send-message", (SendRequest request) =>
        {
            if (string.IsNullOrEmpty(request.Message))
            {
                return Results.Json(new { code = "101", detail = "Message is required" }, statusCode: 400);
            }
            if (request.Phone == null || !Regex.IsMatch(request.Phone, @"^0\d{9}$"))
            {
                return Results.Json(new { code = "102", detail = "Invalid phone number" }, statusCode: 400);
            }

            lock (Messages)
            {
                var message = new Message(Guid.NewGuid().ToString("N"), request.Phone, request.Sender, request.Message, Credits(request.Message));
                Messages.Add(message);
                return Results.Json(new { code = "000", detail = "Success", result = new { transactionId = message.TransactionId, usedCredit = message.Credit } });
            }
        });

        smsMkt.MapPost("api/get-delivery-report", (ReportRequest request) =>
        {
            lock (Messages)
            {
                var messages = Messages.Where(it => it.TransactionId == request.TransactionId).ToList();
                return messages.Any()
                    ? Results.Json(new
                    {
                        code = "000",
                        detail = "Success",
                        result = messages.Select(it => new { phone = it.Phone, status = records.Handsets.GetValueOrDefault(it.Phone, "Delivered"), credit = it.Credit })
                    })
                    : Results.Json(new { code = "404", detail = "Transaction not found" }, statusCode: 404);
            }
        });
    }

    /// <summary>
    /// Plain GSM text takes 160 characters in one part and 153 per part when split; text with
    /// any other character goes as UCS-2, 70 in one part and 67 per part when split.
    /// </summary>
    private static int Credits(string text)
    {
        var unicode = text.Any(c => c > 0x7F);
        var (single, part) = unicode ? (70, 67) : (160, 153);
        return text.Length <= single ? 1 : (text.Length + part - 1) / part;
    }
}
