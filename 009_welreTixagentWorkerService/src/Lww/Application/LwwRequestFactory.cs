using Lww.Core.Abstractions;
using Lww.Models;
using Microsoft.Extensions.Options;
using welreTix.agent_WorkerService.BackgroudServices;
using welreTix.netcore.Data.Dto.Gateway;

namespace Lww.Application
{
    /// <summary>
    /// Builds the LWW run of a gateway configuration from the gateway options: their RequestFactory
    /// when one is set, otherwise the ZTD run for the ZTD configurations and the gateway-files run
    /// for the others.
    /// </summary>
    public sealed class LwwRequestFactory : ILwwRequestFactory
    {
        private readonly GatewayLwwOptions _options;

        public LwwRequestFactory(IOptions<GatewayLwwOptions> options)
        {
            _options = options.Value;
        }

        public LwwRunRequest Create(GatewayConfiguration configuration)
        {
            if (_options.RequestFactory != null)
            {
                return _options.RequestFactory(configuration);
            }
            if (configuration != null && (configuration.ConfigurationType == GatewayConfigurationType.IZtdControllerScriptLocation || configuration.ConfigurationType == GatewayConfigurationType.IZtdControllerDisableKeypad))
            {
                return _options.ZtdFiles;
            }
            return _options.GatewayFiles;
        }
    }
}
