using welreTix.netcore.Interfaces;
using Microsoft.Extensions.DependencyInjection;

namespace welreTix.netcore.Helper.DependencyInjection
{
    /// <summary>
    /// Provides dependency injection extension methods for registering Linux-specific services.
    /// </summary>
    /// <remarks>
    /// This class groups the injection of components and system utilities exclusively required for Linux environments.
    /// </remarks>
    public static class LinuxFunctionExtensions
    {
        /// <summary>
        /// Registers Linux-specific utility services in the provided service collection.
        /// </summary>
        /// <param name="services">
        /// The service collection that the Linux-specific services should be registered in.
        /// </param>
        /// <returns>
        /// The updated service collection containing the registered Linux-specific services.
        /// </returns>
        public static IServiceCollection AddLinuxFunctionCoreServices(
            this IServiceCollection services)
        {
            // Registering this alongside the Windows helper would add a second descriptor, and
            // whichever was registered last would be resolved.
            services.AddSingleton<ISystemOperationHelper, SystemOperationHelper_Linux>();

            return services;
        }
    }
}
