// Stand-in for the CRM customer portal: finds a company branch by tax number or by part of the
// company name, for a caller that sends an Authorization header.
namespace StandIns;

public class CrmServer(CrmServer.Records records)
{
    public class Records
    {
        public List<Branch> Branches { get; set; } = new();
    }

    public record Branch(string TaxId, string BranchNo, string BranchName, string CompanyName);

    public void Map(RouteGroupBuilder crm)
    {
        crm.MapGet("customer/tax-search", (string text, HttpRequest request) =>
        {
            if (string.IsNullOrEmpty(request.Headers.Authorization))
            {
                return Results.Json(new { status = new { code = "401", description = "Unauthorized" } }, statusCode: 401);
            }
            var branch = string.IsNullOrEmpty(text) ? null : records.Branches.FirstOrDefault(it =>
                it.TaxId == text || it.CompanyName.Contains(text, StringComparison.OrdinalIgnoreCase));
            return branch == null
                ? Results.Json(new { status = new { code = "404", description = "Not found" } }, statusCode: 404)
                : Results.Ok(new { status = new { code = "200", description = "Success" }, data = branch });
        });
    }
}
