// Stand-in for the CRM platform: issues client-credentials tokens, serves visitor data by client
// id, creates tasks for known customers and looks customers up by code. Task and customer calls
// must carry an issued token and the subscription key; visitor data the company API key.
using System.Text;

namespace StandIns;

public class WelsatixServer(WelsatixServer.Records records)
{
    public class Records
    {
        public List<Client> Clients { get; set; } = new();
        public string CompanyApiKey { get; set; }
        public string SubscriptionKey { get; set; }
        public List<Visitor> Visitors { get; set; } = new();
        public List<Customer> Customers { get; set; } = new();
    }

    public record Client(string ClientId, string ClientSecret);
    public record Visitor(int ClientId, string Email, string Nickname);
    public record Customer(string CustomerCode, string CustomerName);
    public record TaskRequest(string CustomerCode, string Subject, string Description);
    public record CreatedTask(int TaskId, string CustomerCode, string Subject, string Description);

    private readonly HashSet<string> tokens = new();
    public List<CreatedTask> Tasks { get; } = new();

    public void Map(RouteGroupBuilder welsatix)
    {
        welsatix.MapPost("connect/token", async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            var (clientId, clientSecret) = ((string)form["client_id"], (string)form["client_secret"]);
            var authorization = request.Headers.Authorization.ToString();
            if (authorization.StartsWith("Basic "))
            {
                var pair = Encoding.UTF8.GetString(Convert.FromBase64String(authorization[6..])).Split(':', 2);
                (clientId, clientSecret) = (Uri.UnescapeDataString(pair[0]), Uri.UnescapeDataString(pair[1]));
            }
            if (form["grant_type"] != "client_credentials" || !records.Clients.Contains(new Client(clientId, clientSecret)))
            {
                return Results.Json(new { error = "invalid_client" }, statusCode: 400);
            }

            var token = Guid.NewGuid().ToString("N");
            lock (tokens)
            {
                tokens.Add(token);
            }
            return Results.Json(new { access_token = token, token_type = "Bearer", expires_in = 3600 });
        });

        welsatix.MapGet("company/client/{clientId:int}/visitor-data", (int clientId, HttpRequest request) =>
        {
            if (request.Headers["X-API-KEY-COMPANY"] != records.CompanyApiKey)
            {
                return Results.Unauthorized();
            }
            var visitor = records.Visitors.FirstOrDefault(it => it.ClientId == clientId);
            return visitor == null ? Results.NotFound() : Results.Ok(new { data = visitor });
        });

        welsatix.MapPost("v1/tasks", (TaskRequest task, HttpRequest request) =>
        {
            if (!Authorized(request))
            {
                return Results.Unauthorized();
            }
            if (!records.Customers.Any(it => it.CustomerCode == task.CustomerCode))
            {
                return Results.Ok(new { hasError = true, message = "Customer not found" });
            }

            lock (Tasks)
            {
                var created = new CreatedTask(Tasks.Count + 1, task.CustomerCode, task.Subject, task.Description);
                Tasks.Add(created);
                return Results.Ok(new { hasError = false, data = new[] { created } });
            }
        });

        welsatix.MapGet("v3/Customers/{customerCode}", (string customerCode, HttpRequest request) =>
        {
            if (!Authorized(request))
            {
                return Results.Unauthorized();
            }
            var customer = records.Customers.FirstOrDefault(it => it.CustomerCode == customerCode);
            return customer == null
                ? Results.Ok(new { hasError = true, message = "Customer not found" })
                : Results.Ok(new { hasError = false, data = customer });
        });
    }

    private bool Authorized(HttpRequest request)
    {
        var authorization = request.Headers.Authorization.ToString();
        lock (tokens)
        {
            return request.Headers["Ocp-Apim-Subscription-Key"] == records.SubscriptionKey
                && authorization.StartsWith("Bearer ") && tokens.Contains(authorization[7..]);
        }
    }
}
