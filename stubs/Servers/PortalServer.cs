// Stand-in for the client portal: the e-tax subscription of a client (by API key), a client's
// customer code (by bearer token) and the subscriptions of a list of customer codes, with the
// days remaining counted to the end of the billing cycle.
namespace StandIns;

public class PortalServer(PortalServer.Records records)
{
    private const int ETaxProductId = 104;

    public class Records
    {
        public string ApiKey { get; set; }
        public List<Client> Clients { get; set; } = new();
        public List<Subscription> Subscriptions { get; set; } = new();
    }

    public record Client(int ClientId, string CustomerCode);
    public record Subscription(int SubscriptionId, string CustomerCode, string PlanName, string BillingType, DateTime? DateLastBilling,
        DateTime? BillingCycleEndDate, decimal TransactionBalance, bool IsActive);
    public record CustomerCodesRequest(List<string> CustomerCodes);

    public void Map(RouteGroupBuilder portal)
    {
        portal.MapGet("v2/Subscriptions/current/api-key", (int productId, int clientId, HttpRequest request) =>
        {
            if (request.Headers["x-appname"] != "valdaria" || request.Headers["X-API-KEY"] != records.ApiKey)
            {
                return Results.Unauthorized();
            }
            var subscription = productId == ETaxProductId ? SubscriptionsOf(CustomerCode(clientId)).FirstOrDefault(it => it.IsActive) : null;
            return subscription == null ? Results.NotFound() : Results.Ok(new { data = subscription });
        });

        portal.MapGet("api/Clients/{clientId:int}/customer-code", (int clientId, HttpRequest request) =>
        {
            if (!request.Headers.Authorization.ToString().StartsWith("Bearer ") || request.Headers.Authorization.ToString().Length <= 7)
            {
                return Results.Unauthorized();
            }
            var customerCode = CustomerCode(clientId);
            return customerCode == null ? Results.NotFound() : Results.Ok(new { data = new { customerCode } });
        });

        portal.MapPost("Subscriptions/etax-go", (CustomerCodesRequest request, HttpRequest http) =>
        {
            if (http.Headers["x-appname"] != "valdaria")
            {
                return Results.Unauthorized();
            }
            return Results.Ok(new
            {
                data = request.CustomerCodes.SelectMany(SubscriptionsOf).Select(it => new
                {
                    it.SubscriptionId,
                    it.CustomerCode,
                    it.PlanName,
                    it.BillingType,
                    it.DateLastBilling,
                    it.BillingCycleEndDate,
                    dayRemaining = it.BillingCycleEndDate.HasValue ? Math.Max(0, (it.BillingCycleEndDate.Value.Date - DateTime.Today).Days) : 0,
                    transaction = new { it.TransactionBalance },
                    subscriptionItem = new { it.IsActive }
                })
            });
        });
    }

    private string CustomerCode(int clientId) => records.Clients.FirstOrDefault(it => it.ClientId == clientId)?.CustomerCode;

    private IEnumerable<Subscription> SubscriptionsOf(string customerCode) => records.Subscriptions.Where(it => it.CustomerCode == customerCode);
}
