using welreTix.netcore.Controller.Gateway;
using welreTix.netcore.GlobalResources;
using welreTix.netcore.Interfaces;
using welreTix.netcore.Interfaces.Gateway;
using Microsoft.Extensions.DependencyInjection;

namespace welreTix.netcore.Helper.DependencyInjection
{
    /// <summary>
    /// Provides dependency injection extension methods for registering shared core services.
    /// </summary>
    /// <remarks>
    /// This class groups the injection of independent utility classes, controllers, and components required across all platforms.
    /// </remarks>
    public static class GlobalFunctionExtensions
    {
        /// <summary>
        /// Registers core utility services and controllers in the provided service collection.
        /// </summary>
        /// <param name="services">
        /// The service collection that the core services should be registered in.
        /// </param>
        /// <returns>
        /// The updated service collection containing the registered core services.
        /// </returns>
        public static IServiceCollection AddGlobalFunctionCoreServices(
            this IServiceCollection services)
        {
            // Singleton registration, so every consumer shares one provider instance.
            services.AddSingleton<IGlobalResourceProvider, GlobalResourceProvider>();
            services.AddSingleton<IDownloadExtractionState, DownloadExtractionState>();
            // The gateway services are registered through this call. Calling AddGatewayServices
            // again would add duplicate descriptors, and the last one would win on resolution.
            services.AddGatewayServices();
            services.AddSingleton<IGatewayFilesController, GatewayFilesController>();

            return services;
        }
    }
}
