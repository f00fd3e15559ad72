using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Delivery.Host;
using valdaRia.Domain.Core.Models;

var builder = Host.CreateApplicationBuilder(args);
// A missing DataFolders section gives an empty array, so no folder is made.
foreach (var folder in builder.Configuration.GetSection("DataFolders").Get<string[]>() ?? [])
{
    // Does nothing for a folder that already exists.
    Directory.CreateDirectory(folder);
}

builder.Services.AddDeliveryHost(builder.Configuration);
using var host = builder.Build();

using (var scope = host.Services.CreateScope())
{
    // EnsureCreated builds the schema only when the database is absent. It never migrates an
    // existing one.
    scope.ServiceProvider.GetRequiredService<ValdaRiaDbContext>().Database.EnsureCreated();
    // Startup tasks run one at a time, in registration order, before the host starts.
    foreach (var startup in scope.ServiceProvider.GetServices<IRunOnServiceStartup>())
    {
        await startup.RunAsync();
    }
}

await host.RunAsync();
