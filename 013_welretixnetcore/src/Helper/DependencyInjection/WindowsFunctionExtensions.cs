using welreTix.netcore.Interfaces;
using Microsoft.Extensions.DependencyInjection;

namespace welreTix.netcore.Helper.DependencyInjection
{
    /// <summary>
    /// Provides dependency injection extension methods for registering Windows-specific services.
    /// </summary>
    /// <remarks>
    /// This class groups the injection of components and system utilities exclusively required for Windows environments.
    /// </remarks>
    public static class WindowsFunctionExtensions
    {
        /// <summary>
        /// Registers Windows-specific utility services in the provided service collection.
        /// </summary>
        /// <param name="services">
        /// The service collection that the Windows-specific services should be registered in.
        /// </param>
        /// <returns>
        /// The updated service collection containing the registered Windows-specific services.
        /// </returns>
        public static IServiceCollection AddWindowsFunctionCoreServices(
            this IServiceCollection services)
        {
            // Registered as a singleton. It needs IGlobalResourceProvider and ILogger to be
            // registered in the same container.
            services.AddSingleton<ISystemOperationHelper, SystemOperationHelper_Windows>();

            return services;
        }
    }
}
