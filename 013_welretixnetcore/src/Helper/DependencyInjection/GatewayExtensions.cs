using welreTix.netcore.Controller.Gateway;
using welreTix.netcore.Interfaces.Gateway;
using Microsoft.Extensions.DependencyInjection;
using System;
using ZTD.Services;

namespace welreTix.netcore.Helper.DependencyInjection
{
    /// <summary>
    /// Provides dependency injection extension methods for registering Gateway-specific services.
    /// </summary>
    /// <remarks>
    /// This class groups the injection of components, services, and controllers required for the Gateway infrastructure.
    /// </remarks>
    public static class GatewayExtensions
    {
        /// <summary>
        /// Registers Gateway-specific services and controllers in the provided service collection.
        /// </summary>
        /// <param name="services">
        /// The service collection that the gateway services should be registered in.
        /// </param>
        /// <returns>
        /// The updated service collection containing the registered gateway services.
        /// </returns>
        public static IServiceCollection AddGatewayServices(
            this IServiceCollection services)
        {
            // Null is rejected early so that a broken container setup fails at startup.
            ArgumentNullException.ThrowIfNull(services);

            // These are singletons, so one controller instance is shared for the whole container
            // lifetime.
            services.AddSingleton<IZtdService, ZTDController>();
            services.AddSingleton<IisoCreatorController, ISOCreatorController>();

            return services;
        }
    }
}
