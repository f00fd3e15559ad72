using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Delivery.Domain.ViewModels;
using valdaRia.Delivery.Host;
using StandIns;
using valdaRia.Domain.Core.Models;
using Xunit;

namespace valdaRia.Delivery.Tests;

/// <summary>
/// Starts the stand-in servers on a free port of 127.0.0.1 with the test records, and joins the
/// program as the host does: the host's settings, pointed at those servers and with the database
/// and every folder moved to a temporary folder, through AddDeliveryHost; then the database is
/// created and every startup hook runs.
/// </summary>
public sealed class DeliveryFixture : IAsyncLifetime
{
    public string Root { get; } = Path.Combine(Path.GetTempPath(), "valdaria-tests-" + Guid.NewGuid().ToString("N"));
    public IConfiguration Configuration { get; private set; }
    public ServiceProvider Services { get; private set; }
    public WebApplication Servers { get; private set; }
    public string ServersAddress { get; private set; }

    public async Task InitializeAsync()
    {
        Directory.CreateDirectory(Root);
        var records = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "records.json")))!;
        records["r2"]!["root"] = Folder("r2");
        File.WriteAllText(Path.Combine(Root, "records.json"), records.ToJsonString());
        Servers = StandInServers.Build(["--urls", "http://127.0.0.1:0", "--Records", Path.Combine(Root, "records.json"), "--Logging:LogLevel:Default", "Warning"]);
        await Servers.StartAsync();
        ServersAddress = Servers.Urls.Single();

        var appSettings = Path.Combine(AppContext.BaseDirectory, "appsettings.json");
        var standIns = new ConfigurationBuilder().AddJsonFile(appSettings).Build().AsEnumerable()
            .Where(it => it.Value?.StartsWith("http://127.0.0.1:5080") == true)
            .ToDictionary(it => it.Key, it => ServersAddress + it.Value["http://127.0.0.1:5080".Length..]);
        Configuration = new ConfigurationBuilder()
            .AddJsonFile(appSettings)
            .AddInMemoryCollection(standIns)
            .AddInMemoryCollection(new Dictionary<string, string>
            {
                ["ConnectionStrings:ValdaRia"] = $"Data Source={Path.Combine(Root, "valdaria.db")}",
                ["AppSettings:DocOnePath"] = Folder("docone"),
                ["AppSettings:EDocPath"] = Folder("edoc"),
                ["SmtpSettings:PickupDirectoryLocation"] = Folder("mail"),
            })
            .Build();
        Services = BuildProvider();
        await StartAsync(Services);
    }

    public T Server<T>() => Servers.Services.GetRequiredService<T>();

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
    public IServiceScope Scope(string companyCode = null, string userId = null, string username = null, string bearerToken = null)
    {
        var scope = Services.CreateScope();
        var user = scope.ServiceProvider.GetRequiredService<SystemUser>();
        (user.CompanyCode, user.UserId, user.Username, user.BearerToken) = (companyCode, userId, username, bearerToken);
        return scope;
    }

    /// <summary>
    /// Stores the entities whose keys are not stored yet.
    /// </summary>
    public async Task SeedAsync(params object[] entities)
    {
        using var scope = Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<ValdaRiaDbContext>();
        foreach (var entity in entities)
        {
            var key = db.Model.FindEntityType(entity.GetType())!.FindPrimaryKey()!.Properties.Select(it => it.PropertyInfo!.GetValue(entity)).ToArray();
            if (await db.FindAsync(entity.GetType(), key) == null)
            {
                db.Add(entity);
            }
        }
        await db.SaveChangesAsync();
    }

    /// <summary>
    /// The SFTP server that .ci/run starts (README says how to start one by hand): its host, port,
    /// user and the text of the user's private key, from SFTP_HOST, SFTP_PORT, SFTP_USER, SFTP_KEY.
    /// </summary>
    public static (string Host, int Port, string User, string PrivateKey) Sftp()
    {
        static string Read(string name) => Environment.GetEnvironmentVariable(name) ?? throw new InvalidOperationException($"{name} is not set: start the SFTP server as README says.");
        return (Read("SFTP_HOST"), int.Parse(Read("SFTP_PORT")), Read("SFTP_USER"), File.ReadAllText(Read("SFTP_KEY")));
    }

    /// <summary>
    /// The bytes a download writes into the response.
    /// </summary>
    public static async Task<byte[]> ReadAsync(PushStreamResult result)
    {
        var context = new DefaultHttpContext();
        var body = new MemoryStream();
        context.Response.Body = body;
        await result.ExecuteResultAsync(new ActionContext(context, new RouteData(), new ActionDescriptor()));
        return body.ToArray();
    }

    public async Task DisposeAsync()
    {
        await Services.DisposeAsync();
        await Servers.DisposeAsync();
    }
}

[CollectionDefinition("Delivery")]
public class DeliveryCollection : ICollectionFixture<DeliveryFixture>
{
}
