using Microsoft.Extensions.Logging;

namespace welreTix.netcore
{
    /// <summary>
    /// ILoggerService over the program's own logging (its logger factory), for the controllers
    /// built without dependency injection.
    /// </summary>
    public class LoggerService : ILoggerService
    {
        private readonly ILoggerFactory _loggerFactory;

        public LoggerService(ILoggerFactory loggerFactory)
        {
            _loggerFactory = loggerFactory;
        }

        public ILogger<T> CreateLogger<T>()
        {
            return _loggerFactory.CreateLogger<T>();
        }
    }
}
