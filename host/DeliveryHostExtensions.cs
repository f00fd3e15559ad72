using AutoMapper;
using EventBus;
using EventBus.Abstractions;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.Models;
using valdaRia.Delivery.Application.AutoMappers;
using valdaRia.Delivery.Application.Configuration.DependencyInjection;
using valdaRia.Delivery.Application.Services;
using valdaRia.Delivery.Data.Repositories;
using valdaRia.Delivery.Domain.CommandHandlers;
using valdaRia.Delivery.Domain.Interfaces;
using valdaRia.Delivery.Domain.Models.SmsMkt;
using valdaRia.Domain.Core.Bus;
using valdaRia.Domain.Core.Interfaces;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Delivery.Host;

public static class DeliveryHostExtensions
{
    /// <summary>
    /// Joins the delivery system: settings, database, repositories, mediator, mapper, event bus,
    /// the implementations the application layer takes in, and then the delivery system itself.
    /// </summary>
    public static IServiceCollection AddDeliveryHost(this IServiceCollection services, IConfiguration configuration)
    {
        // TryAdd keeps any IConfiguration the host has already registered.
        services.TryAddSingleton(configuration);
        services.AddLogging();
        // Each options class binds to the section with its own name, e.g. the "AppSettings"
        // section for AppSettings.
        services.Configure<AppSettings>(configuration.GetSection(nameof(AppSettings)));
        services.Configure<UrlsConfig>(configuration.GetSection(nameof(UrlsConfig)));
        services.Configure<SmsMktSettings>(configuration.GetSection(nameof(SmsMktSettings)));
        services.Configure<SmtpSettings>(configuration.GetSection(nameof(SmtpSettings)));

        // Uses the SQLite connection string named "ValdaRia". Program creates the schema at start.
        services.AddDbContext<ValdaRiaDbContext>(options => options.UseSqlite(configuration.GetConnectionString("ValdaRia")));
        // Repositories are scoped like the DbContext, so all of them in one scope share one
        // context and one set of pending changes.
        services.AddScoped<ICompanyRepository, CompanyRepository>();
        services.AddScoped<ICompanyProfileRepository, CompanyProfileRepository>();
        services.AddScoped<IConfigurationRepository, ConfigurationRepository>();
        services.AddScoped<ICpaSettingRepository, CpaSettingRepository>();
        services.AddScoped<IEmailDeliveryReportRepository, EmailDeliveryReportRepository>();
        services.AddScoped<IJobTaskRepository, JobTaskRepository>();
        services.AddScoped<IJobTaskDetailRepository, JobTaskDetailRepository>();
        services.AddScoped<IProductRepository, ProductRepository>();
        services.AddScoped<ITraderRegistrationRepository, TraderRegistrationRepository>();
        services.AddScoped<IUserAuthorizationRepository, UserAuthorizationRepository>();
        services.AddScoped<IWebHookActivityRepository, WebHookActivityRepository>();

        // Command handlers are registered by DomainCommandsBootStrapper alone, so MediatR is not
        // asked to scan for them.
        services.AddScoped<IMediator, Mediator>();
        // Commands sent through IMediatorHandler go to the in-process bus, once per scope.
        services.AddScoped<IMediatorHandler, InMemoryBus>();
        // The mapper configuration is built here, during registration, and one mapper is shared by
        // all scopes.
        services.AddSingleton<IMapper>(new MapperConfiguration(cfg => cfg.AddProfiles(DeliveryAutoMapperConfiguration.RegisterMappings())).CreateMapper());
        services.AddSingleton<IEventBus, InProcessEventBus>();

        services.AddScoped<SystemUser>();
        // ISystemUser returns the same scoped SystemUser instance, so a value set through either
        // type is seen through the other.
        services.AddScoped<ISystemUser>(sp => sp.GetRequiredService<SystemUser>());
        services.AddSingleton<IFileService, FileService>();
        services.AddSingleton<IStorageProviderFactory, S3StorageProviderFactory>();
        services.AddSingleton<IDateTimeService, DateTimeService>();
        services.AddScoped<IJobTaskDetailService, JobTaskDetailService>();
        services.AddScoped<EDocDelivery>();
        services.AddScoped<DocumentSms>();
        // Both an in-memory cache and an in-memory distributed cache are registered, so each
        // interface can be resolved.
        services.AddMemoryCache();
        services.AddDistributedMemoryCache();
        // LineMessageService and WelsatixService take a plain HttpClient for their absolute URLs;
        // LINE's go to UrlsConfig:Line when it is set.
        services.AddTransient<LinePushAddressHandler>();
        // AddHttpMessageHandler takes the handler from the container, so it must stay registered
        // above.
        services.AddHttpClient(Options.DefaultName).AddHttpMessageHandler<LinePushAddressHandler>();
        // CreateClient with no name uses the default named client, so this plain HttpClient
        // carries the LINE handler.
        services.AddTransient(sp => sp.GetRequiredService<IHttpClientFactory>().CreateClient());
        services.AddScoped<DocOneFileStore>();

        // The delivery system is registered last, after the implementations it takes in.
        return services.ConfigureValdaRiaDeliverySystem();
    }
}
