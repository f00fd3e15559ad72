/*
 * Single entry point for the delivery registrations: adds the application services, then the
 * command handlers, and returns the same collection.
 */
using Microsoft.Extensions.DependencyInjection;
namespace valdaRia.Delivery.Application.Configuration.DependencyInjection
{
    public static class DeliverySystemBootstrap
    {
        public static IServiceCollection ConfigureValdaRiaDeliverySystem(this IServiceCollection services)
        {
            services.AddApplicationServices();
            services.AddDeliveryDomainCommandsServices();
            return services;
        }    
    }
}
