using Microsoft.Extensions.DependencyInjection;
using System;

namespace welreTix.netcore.Helper.DependencyInjection
{
    /// <summary>
    /// Provides the central dependency injection registration methods for the welreTix.NET Core application.
    /// </summary>
    /// <remarks>
    /// This class combines system-specific and system-independent service registrations into one central registration.
    /// </remarks>
    public static class DependencyInjectionExtensions
    {
        /// <summary>
        /// Registers Windows-specific and shared core services, including the Gateway services, in the provided service collection.
        /// </summary>
        /// <param name="services">
        /// The service collection that the application services should be registered in.
        /// </param>
        /// <returns>
        /// The updated service collection containing the registered application services.
        /// </returns>
        public static IServiceCollection addDependencyInjection(
            this IServiceCollection services)
        {
            ArgumentNullException.ThrowIfNull(services);

            // Only the Windows helper is registered here. The Linux registration is never called
            // from this entry point.
            services.AddWindowsFunctionCoreServices();
            // Shared services include the resource provider that SystemOperationHelper_Windows
            // requires in its constructor.
            services.AddGlobalFunctionCoreServices();

            return services;
        }
    }
}
