// Stand-in for the central platform: users and roles for a caller with a bearer token, and the
// integration settings: platform settings are stored as JSON per detail setting, searched by one
// of their values (with the integration API key), added, edited and listed by platform group.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace StandIns;

public class SolrabexServer(SolrabexServer.Records records)
{
    private const string PlatformSettingGroup = "400025";

    public class Records
    {
        public string IntegrationApiKey { get; set; }
        public List<User> Users { get; set; } = new();
        public List<Role> Roles { get; set; } = new();
        public List<IntegrationSetting> IntegrationSettings { get; set; } = new();
    }

    public record User(string Id, string Name, string Email);
    public record Role(int Id, string Name);

    public class IntegrationSetting
    {
        public int IntegrationSettingId { get; set; }
        public string PlatformGroupId { get; set; }
        public string ModuleId { get; set; }
        public List<DetailSetting> IntegrationDetailSettings { get; set; } = new();
    }

    public class DetailSetting
    {
        public int IntegrationDetailSettingId { get; set; }
        public string JsonPlatformSetting { get; set; }
        public string UpdatedBy { get; set; }
    }

    public record UsersRequest(List<string> Ids, string Fields);
    public record PlatformSettingRequest(string PlatformGroupId, string Key, string Value, string ModuleId);
    public record DetailSettingRequest(int? IntegrationDetailSettingId, string JsonPlatformSetting);

    public void Map(RouteGroupBuilder solrabex)
    {
        solrabex.MapPost("users", (UsersRequest body, HttpRequest request) => Bearer(request) ?? Results.Ok(new
        {
            status = new { code = "200", description = "Success" },
            data = records.Users.Where(it => body.Ids.Contains(it.Id))
        }));

        solrabex.MapGet("roles", (HttpRequest request) => Bearer(request) ?? Results.Ok(new { status = new { code = "200", description = "Success" }, data = records.Roles }));

        solrabex.MapPost($"v1/integration/{PlatformSettingGroup}/detail-settings", (JsonObject body, HttpRequest request) => Bearer(request) ?? Locked(() =>
        {
            var setting = records.IntegrationSettings.FirstOrDefault(it => it.PlatformGroupId == PlatformSettingGroup);
            if (setting == null)
            {
                setting = new IntegrationSetting { IntegrationSettingId = records.IntegrationSettings.Count + 1, PlatformGroupId = PlatformSettingGroup };
                records.IntegrationSettings.Add(setting);
            }
            var detail = new DetailSetting
            {
                IntegrationDetailSettingId = records.IntegrationSettings.SelectMany(it => it.IntegrationDetailSettings).Select(it => it.IntegrationDetailSettingId).DefaultIfEmpty(0).Max() + 1,
                JsonPlatformSetting = body["PlatFormSetting"]?.ToJsonString()
            };
            setting.IntegrationDetailSettings.Add(detail);
            return Results.Ok(new { data = detail, result = "Created" });
        }));

        solrabex.MapPost("v1/integration/settings/platform-settings", (PlatformSettingRequest body, HttpRequest request) => ApiKey(request) ?? Locked(() =>
            Results.Ok(new
            {
                data = records.IntegrationSettings
                    .Where(it => it.PlatformGroupId == body.PlatformGroupId && (string.IsNullOrEmpty(body.ModuleId) || it.ModuleId == body.ModuleId))
                    .Select(it => new
                    {
                        it.IntegrationSettingId,
                        it.PlatformGroupId,
                        it.ModuleId,
                        integrationDetailSettings = it.IntegrationDetailSettings.Where(detail => HasValue(detail, body.Key, body.Value)).ToList()
                    })
                    .Where(it => it.integrationDetailSettings.Any())
            })));

        solrabex.MapPut("v1/integration/detail-settings/{id:int}", (int id, string userId, DetailSettingRequest body, HttpRequest request) => ApiKey(request) ?? Locked(() =>
        {
            var detail = records.IntegrationSettings.SelectMany(it => it.IntegrationDetailSettings).FirstOrDefault(it => it.IntegrationDetailSettingId == id);
            if (detail == null)
            {
                return Results.Json(new { statusCode = "404", message = "Detail setting not found" }, statusCode: 404);
            }
            detail.JsonPlatformSetting = body.JsonPlatformSetting ?? detail.JsonPlatformSetting;
            detail.UpdatedBy = userId;
            return Results.Ok(detail);
        }));

        solrabex.MapGet("v1/integration/settings", (string platformGroup, HttpRequest request) => Bearer(request) ?? Locked(() =>
            Results.Ok(records.IntegrationSettings.Where(it => it.PlatformGroupId == platformGroup))));
    }

    public List<IntegrationSetting> IntegrationSettings => records.IntegrationSettings;

    private IResult Locked(Func<IResult> handle)
    {
        lock (this)
        {
            return handle();
        }
    }

    private static IResult Bearer(HttpRequest request) =>
        request.Headers.Authorization.ToString().StartsWith("Bearer ") ? null : Results.Json(new { statusCode = "401", message = "Unauthorized" }, statusCode: 401);

    private IResult ApiKey(HttpRequest request) =>
        request.Headers["X-API-KEY-INTEGRATION-CONTROLLER"] == records.IntegrationApiKey ? null : Results.Json(new { statusCode = "401", message = "Unauthorized" }, statusCode: 401);

    private static bool HasValue(DetailSetting detail, string key, string value)
    {
        if (string.IsNullOrEmpty(detail.JsonPlatformSetting))
        {
            return false;
        }
        var setting = JsonNode.Parse(detail.JsonPlatformSetting) as JsonObject;
        return setting != null && setting.Any(it => string.Equals(it.Key, key, StringComparison.OrdinalIgnoreCase)
            && it.Value?.GetValueKind() == JsonValueKind.String && it.Value.GetValue<string>() == value);
    }
}
