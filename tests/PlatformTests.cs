/*
 * Checks the clients for the outside services that delivery calls: the central platform (users,
 * roles, integration and webhook settings), the CRM, the branch search, the client portal and the
 * CPA setting lookup. Each test resolves a client from a fresh fixture scope, with or without a
 * bearer token, and compares its answers with the data the fixture's servers hold. Failure paths
 * come from dropping the token, asking for unknown codes, or building a separate provider through
 * BuildProvider with one setting changed.
 */
using Microsoft.Extensions.DependencyInjection;
using StandIns;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.Models;
using valdaRia.Delivery.Domain.Interfaces;
using valdaRia.Delivery.Domain.Interfaces.RD;
using valdaRia.Delivery.Domain.Interfaces.SolrabexCore;
using valdaRia.Delivery.Domain.Interfaces.Welsatix;
using valdaRia.Delivery.Domain.ViewModels.SolrabexCore;
using valdaRia.Delivery.Domain.ViewModels.Welsatix;
using valdaRia.Domain.Core.Models;
using Xunit;

namespace valdaRia.Delivery.Tests;

[Collection("Delivery")]
public class PlatformTests(DeliveryFixture fixture)
{
    [Fact]
    public async Task Central_platform_serves_users_roles_and_the_integration_settings()
    {
        // The bearer token travels with this scope; the next test's scope has none, and its role
        // lookup is refused with 401.
        using var scope = fixture.Scope(bearerToken: "Bearer user-token");
        var platform = scope.ServiceProvider.GetRequiredService<ISolrabexCoreService>();

        Assert.Equal("Somchai", Assert.Single((await platform.GetUserInformationList(["U1"])).Data).Name);
        Assert.Equal("Admin", Assert.Single((await platform.GetAllRole()).Data).Name);

        var sent = await platform.SendPlatFormSettingOpenApiValdaRiaAsync(new PlatFormSettingModel { CompanyCode = "C000130", Url = "http://127.0.0.1/hooks/c130" });
        Assert.Equal("200", sent.Status.Code);
        // The lookup by the same company code finds the setting the previous call sent, URL
        // intact. An unknown code gives an empty list rather than null.
        var found = Assert.Single(await platform.GetIntegrationSettingsByPlatformSetting("400025", "CompanyCode", "C000130", null));
        var detail = Assert.Single(found.IntegrationDetailSettings);
        Assert.Equal("http://127.0.0.1/hooks/c130", detail.PlatFormSetting.Url);
        Assert.Empty(await platform.GetIntegrationSettingsByPlatformSetting("400025", "CompanyCode", "C999999", null));

        var webhooks = Assert.Single(await platform.GetWebhookSettingsAsync());
        Assert.Equal("C000013", Assert.Single(webhooks.IntegrationDetailSettings).PlatFormSetting.CompanyCode);
    }

    [Fact]
    public async Task Central_platform_edits_a_detail_setting_and_reports_refusals()
    {
        using var scope = fixture.Scope();
        var platform = scope.ServiceProvider.GetRequiredService<ISolrabexCoreService>();

        // The edit goes through in a scope without a bearer token, while GetAllRole in that scope
        // is refused. The JSON keeps CompanyCode C000013, so the other test's check on this
        // setting holds whichever test runs first.
        await platform.EditIntegrationDetailSetting("U2", new IntegrationDetailSettingDto { IntegrationDetailSettingId = 1, JsonPlatformSetting = "{\"CompanyCode\":\"C000013\",\"Url\":\"http://127.0.0.1/hooks/edited\"}" });

        // The edit is read from SolrabexServer's own stored settings, not through the client.
        var edited = fixture.Server<SolrabexServer>().IntegrationSettings.SelectMany(it => it.IntegrationDetailSettings).Single(it => it.IntegrationDetailSettingId == 1);
        Assert.Equal("U2", edited.UpdatedBy);
        Assert.Contains("edited", edited.JsonPlatformSetting);
        Assert.Equal(("401", "Unauthorized"), ((await platform.GetAllRole()).Status.Code, (await platform.GetAllRole()).Status.Description));
        // Without the token, the webhook settings call gives null.
        Assert.Null(await platform.GetWebhookSettingsAsync());

        // With the base URL pointed at a path the server does not serve, both calls below report
        // Unknown as their status code.
        await using var unknownPath = fixture.BuildProvider(services => services.Configure<UrlsConfig>(urls => urls.SolrabexCore = fixture.ServersAddress + "/nowhere/"));
        using var unknownScope = unknownPath.CreateScope();
        var bodiless = unknownScope.ServiceProvider.GetRequiredService<ISolrabexCoreService>();
        Assert.Equal(("Unknown", "Unknown"), ((await bodiless.GetAllRole()).Status.Code, (await bodiless.GetUserInformationList(["U1"])).Status.Code));
    }

    [Fact]
    public async Task Crm_serves_visitor_data_creates_tasks_and_finds_customers()
    {
        using var scope = fixture.Scope();
        var crm = scope.ServiceProvider.GetRequiredService<IWelsatixService>();

        Assert.Equal("Somchai", (await crm.GetVisitorDataAsync(41)).Nickname);
        // The created task is checked twice: in the client's answer, and in WelsatixServer's task
        // list under the same TaskId.
        var task = await crm.CreateTaskAsync(new WelsatixCreationTaskDto { CustomerCode = "C000014", Subject = "Invoice question" }, default);
        Assert.Equal("Invoice question", task.Subject);
        Assert.Contains(fixture.Server<WelsatixServer>().Tasks, it => it.TaskId == task.TaskId && it.CustomerCode == "C000014");
        Assert.Equal("Acme Trading", (await crm.GetCustomerByCustomerCode("C000014", default)).CustomerName);
    }

    [Fact]
    public async Task Crm_answers_null_for_an_error_body_a_refused_call_and_a_refused_token()
    {
        using (var scope = fixture.Scope())
        {
            var crm = scope.ServiceProvider.GetRequiredService<IWelsatixService>();
            // Unknown customer code C999999 and unknown visitor 99 make each call answer null.
            Assert.Null(await crm.CreateTaskAsync(new WelsatixCreationTaskDto { CustomerCode = "C999999", Subject = "Lost" }, default));
            Assert.Null(await crm.GetCustomerByCustomerCode("C999999", default));
            Assert.Null(await crm.GetVisitorDataAsync(99));
        }

        // A wrong client secret makes the token provider answer null, and a CRM call made with
        // that provider also gives null.
        await using var wrongSecret = fixture.BuildProvider(services => services.Configure<AppSettings>(settings => settings.WelsatixClientSecret = "wrong"));
        using (var scope = wrongSecret.CreateScope())
        {
            Assert.Null(await scope.ServiceProvider.GetRequiredService<IAccessTokenProvider>().GetAccessToken(default));
            Assert.Null(await scope.ServiceProvider.GetRequiredService<IWelsatixService>().GetCustomerByCustomerCode("C000014", default));
        }
    }

    [Fact]
    public async Task Branch_search_finds_a_company_branch_by_tax_number()
    {
        using var scope = fixture.Scope(bearerToken: "Bearer user-token");

        // This tax number leads to branch 00001; an unknown one returns a result whose Data is
        // null.
        var found = await scope.ServiceProvider.GetRequiredService<IRdService>().SearchCompanyBranch("0105551234567");

        Assert.Equal(("00001", "Bang Na"), (found.Data.BranchNo, found.Data.BranchName));
        Assert.Null((await scope.ServiceProvider.GetRequiredService<IRdService>().SearchCompanyBranch("no such company")).Data);
    }

    [Fact]
    public async Task Client_portal_serves_the_current_customer_and_all_subscriptions()
    {
        // Company C000016 is seeded before the portal calls, and the subscription answer below
        // carries the same customer code.
        await fixture.SeedAsync(new Company { CompanyCode = "C000016", CustomerCode = "C000016" });
        using var scope = fixture.Scope(bearerToken: "Bearer user-token");
        var portal = scope.ServiceProvider.GetRequiredService<IClientPortalService>();

        Assert.Equal("E-Tax Pro", (await portal.GetCurrentSubscriptionInternalAsync(16)).Data.PlanName);
        Assert.Null(await portal.GetCurrentSubscriptionInternalAsync(99));
        Assert.Equal("C000016", (await portal.GetCustomerSubscriptionAsync(16)).CustomerCode);
        var subscription = Assert.Single(await portal.GetAllCustomerSubscriptionsAsync());
        Assert.Equal(("E-Tax Pro", 1601, 1250.50m, true), (subscription.PlanName, subscription.SubscriptionId, subscription.TransactionBalance, subscription.IsActive));
        // DayRemaining counts whole days from today to the subscription's end, so the expected
        // value is computed from today when the test runs.
        Assert.Equal((new DateTime(2099, 1, 1) - DateTime.Today).Days, subscription.DayRemaining);
    }

    [Fact]
    public async Task Cpa_setting_comes_from_the_traders_profile_code_and_stays_cached()
    {
        // Seeds a trader with profile code P0018 and the CPA setting for industry 18 that the
        // lookups below resolve to.
        await fixture.SeedAsync(new TraderRegistration { TaxId = "0105550018001", ProfileCode = "P0018" }, new CpaSetting { IndustryCode = "18" });
        using var scope = fixture.Scope();
        var cpa = scope.ServiceProvider.GetRequiredService<ICpaSettingService>();

        // A tax id with a branch suffix after the dash resolves through the trader's profile code.
        // An unregistered tax id gives null.
        Assert.Equal("18", (await cpa.GetCpaSettingAsync("0105550018001-00000")).IndustryCode);
        Assert.Equal("18", (await cpa.GetCpaSettingForProfileCodeAsync("P0018")).IndustryCode);
        Assert.Null(await cpa.GetCpaSettingAsync("0105559999999"));

        var db = scope.ServiceProvider.GetRequiredService<ValdaRiaDbContext>();
        // Removing the trader registration leaves the next lookup unchanged, so the answer comes
        // from a cache the first call filled.
        db.RemoveRange(db.TraderRegistrations.Where(it => it.TaxId == "0105550018001"));
        await db.SaveChangesAsync();
        Assert.Equal("18", (await cpa.GetCpaSettingAsync("0105550018001-00000")).IndustryCode);
    }
}
