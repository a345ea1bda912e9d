using Microsoft.Extensions.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace welreTix.netcore.GlobalResources
{
    /// <summary>
    /// Provides access to global runtime resources such as externally referenced URLs or network locations.
    /// </summary>
    /// <remarks>
    /// No persisted value is currently available, so the provider falls back to predefined defaults.
    /// </remarks>
    public sealed class GlobalResourceProvider : IGlobalResourceProvider
    {
        /// <summary>
        /// Writes diagnostic output for global resource resolution activities.
        /// </summary>
        private readonly ILogger<GlobalResourceProvider> _logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="GlobalResourceProvider"/> class.
        /// </summary>
        /// <param name="logger">
        /// The logger used to report resource resolution results and failures.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// Thrown when <paramref name="logger"/> is <see langword="null"/>.
        /// </exception>
        public GlobalResourceProvider(
            ILogger<GlobalResourceProvider> logger)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Resolves the requested global resource value.
        /// </summary>
        /// <param name="key">
        /// The logical identifier of the global resource to resolve.
        /// </param>
        /// <param name="cancellationToken">
        /// A token used to cancel the asynchronous operation.
        /// </param>
        /// <returns>
        /// A task that represents the asynchronous operation and returns the resolved resource value.
        /// </returns>
        public Task<string> GetValueAsync(GlobalResourceKey key, CancellationToken cancellationToken = default)
        {
            // Only the lookup of a stored value is guarded. A failure in the fallback below is not
            // caught.
            try
            {
                _logger.LogDebug(
                    "Resolving global resource '{GlobalResourceKey}' for environment '{Environment}'.",
                    key,
                    GlobalData.CurrentEnviroment);

                // The value is always null, so the branch below never runs and every call ends in
                // the defaults.
                string? value = null;

                if (!string.IsNullOrWhiteSpace(value))
                {
                    _logger.LogInformation(
                        "Resolved global resource '{GlobalResourceKey}' from database.",
                        key);

                    return Task.FromResult(value);
                }
            }
            catch (Exception exception)
            {
                // A failure while resolving the stored value is logged, and the method then
                // continues to the defaults.
                _logger.LogError(
                    exception,
                    "Failed to resolve global resource '{GlobalResourceKey}' from database. Falling back to defaults.",
                    key);
            }

            // The method is not async, so a KeyNotFoundException from the defaults is thrown
            // directly to the caller instead of being returned as a faulted task.
            var defaultValue = GlobalResourceDefaults.GetValue(key);

            _logger.LogInformation(
                "Resolved global resource '{GlobalResourceKey}' from fallback defaults.",
                key);

            // The value is already known, so it is returned as a completed task and the
            // cancellation token is never checked.
            return Task.FromResult(defaultValue);
        }
    }
}
