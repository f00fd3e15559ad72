using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Delivery.Host;
using valdaRia.Domain.Core.Models;
using Xunit;

namespace valdaRia.Delivery.Tests;

/// <summary>
/// Joins the program as the host does: the host's settings, with the database and every folder
/// moved to a temporary folder, through AddDeliveryHost; then the database is created and every
/// startup hook runs.
/// </summary>
public sealed class DeliveryFixture : IAsyncLifetime
{
    public string Root { get; } = Path.Combine(Path.GetTempPath(), "valdaria-tests-" + Guid.NewGuid().ToString("N"));
    public IConfiguration Configuration { get; private set; }
    public ServiceProvider Services { get; private set; }

    public async Task InitializeAsync()
    {
        Directory.CreateDirectory(Root);
        Configuration = new ConfigurationBuilder()
            .AddJsonFile(Path.Combine(AppContext.BaseDirectory, "appsettings.json"))
            .AddInMemoryCollection(new Dictionary<string, string>
            {
                ["ConnectionStrings:ValdaRia"] = $"Data Source={Path.Combine(Root, "valdaria.db")}",
                ["AppSettings:DocOnePath"] = Folder("docone"),
            })
            .Build();
        Services = BuildProvider();
        await StartAsync(Services);
    }

    public string Folder(string name) => Directory.CreateDirectory(Path.Combine(Root, name)).FullName;

    public ServiceProvider BuildProvider(Action<IServiceCollection> configure = null)
    {
        var services = new ServiceCollection();
        services.AddDeliveryHost(Configuration);
        configure?.Invoke(services);
        return services.BuildServiceProvider(new ServiceProviderOptions { ValidateScopes = true, ValidateOnBuild = true });
    }

    public static async Task StartAsync(IServiceProvider services)
    {
        using var scope = services.CreateScope();
        await scope.ServiceProvider.GetRequiredService<ValdaRiaDbContext>().Database.EnsureCreatedAsync();
        foreach (var startup in scope.ServiceProvider.GetServices<IRunOnServiceStartup>())
        {
            await startup.RunAsync();
        }
    }

    /// <summary>
    /// A scope asked for by the given user of the given company.
    /// </summary>
    public IServiceScope Scope(string companyCode = null, string userId = null, string username = null)
    {
        var scope = Services.CreateScope();
        var user = scope.ServiceProvider.GetRequiredService<SystemUser>();
        (user.CompanyCode, user.UserId, user.Username) = (companyCode, userId, username);
        return scope;
    }

    public async Task SeedAsync(params object[] entities)
    {
        using var scope = Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<ValdaRiaDbContext>();
        db.AddRange(entities);
        await db.SaveChangesAsync();
    }

    public Task DisposeAsync()
    {
        Services.Dispose();
        return Task.CompletedTask;
    }
}

[CollectionDefinition("Delivery")]
public class DeliveryCollection : ICollectionFixture<DeliveryFixture>
{
}
