using System.Collections.Generic;

namespace welreTix.netcore.GlobalResources
{
    /// <summary>
    /// Provides fallback values for global resources that cannot be resolved from the persisted resource storage.
    /// </summary>
    public static class GlobalResourceDefaults
    {
        /// <summary>
        /// Contains the environment-specific fallback URLs for each global resource.
        /// </summary>
        private static readonly IReadOnlyDictionary<GlobalResourceKey, IReadOnlyDictionary<EnviromentState, string>> Values =
            new Dictionary<GlobalResourceKey, IReadOnlyDictionary<EnviromentState, string>>
            {
                [GlobalResourceKey.IsoCreatorDownloadPath] = new Dictionary<EnviromentState, string>
                {
                    [EnviromentState.Local] = "https://update.internal-test.example/ISOCreator.zip",
                    [EnviromentState.Test] = "https://update.internal-test.example/ISOCreator.zip",
                    [EnviromentState.Preview] = "https://updates.preview-host.example/ISOCreator.zip",
                    [EnviromentState.Productiv] = "https://updates.production-host.example/ISOCreator.zip"
                },
                [GlobalResourceKey.welreTixAgentPackagePath] = new Dictionary<EnviromentState, string>
                {
                    [EnviromentState.Local] = "https://update.internal-test.example/welreTix.agent_Package_x64.msi",
                    [EnviromentState.Test] = "https://update.internal-test.example/welreTix.agent_Package_x64.msi",
                    [EnviromentState.Preview] = "https://updates.preview-host.example/welreTix.agent_Package_x64.msi",
                    [EnviromentState.Productiv] = "https://updates.production-host.example/welreTix.agent_Package_x64.msi"
                }
            };

        /// <summary>
        /// Returns the fallback value for the requested global resource in the current environment.
        /// </summary>
        /// <param name="key">
        /// The resource key whose fallback URL should be returned.
        /// </param>
        /// <returns>
        /// The environment-specific fallback URL.
        /// </returns>
        /// <exception cref="KeyNotFoundException">
        /// Thrown when the resource or the environment-specific value has not been configured.
        /// </exception>
        public static string GetValue(
            GlobalResourceKey key)
        {
            // Uses the environment that is current at call time, so changing
            // GlobalData.CurrentEnviroment changes the URL returned.
            return GetValue(key, GlobalData.CurrentEnviroment);
        }

        /// <summary>
        /// Returns the fallback value for the requested global resource in the specified environment.
        /// </summary>
        /// <param name="key">
        /// The resource key whose fallback URL should be returned.
        /// </param>
        /// <param name="environment">
        /// The target environment.
        /// </param>
        /// <returns>
        /// The environment-specific fallback URL.
        /// </returns>
        /// <exception cref="KeyNotFoundException">
        /// Thrown when the resource or the environment-specific value has not been configured.
        /// </exception>
        public static string GetValue(
            GlobalResourceKey key,
            EnviromentState environment)
        {
            // A key without an entry throws instead of returning null. Each new GlobalResourceKey
            // needs an entry in Values.
            if (!Values.TryGetValue(key, out var environmentValues))
            {
                throw new KeyNotFoundException($"No global resource default was configured for key '{key}'.");
            }

            // Each key needs a value for every EnviromentState in use. A missing pair throws.
            if (!environmentValues.TryGetValue(environment, out var value))
            {
                throw new KeyNotFoundException(
                    $"No global resource default was configured for key '{key}' and environment '{environment}'.");
            }

            // Local and Test return the same URL for both keys.
            return value;
        }
    }
}
