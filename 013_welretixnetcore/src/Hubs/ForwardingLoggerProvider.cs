/*
 * Hands the single injected logger to every category the SignalR client asks for; Dispose does
 * nothing, since it does not own that logger.
 */
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Logging;

namespace welreTix.netcore.Hubs
{
    public sealed class ForwardingLoggerProvider : ILoggerProvider
    {
        private readonly ILogger<object> _logger;
        public ForwardingLoggerProvider(ILogger<object> logger) => _logger = logger;
        public ILogger CreateLogger(string categoryName) => _logger;
        public void Dispose() { }
    }
}
