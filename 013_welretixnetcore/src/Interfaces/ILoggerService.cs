using Microsoft.Extensions.Logging;

namespace welreTix.netcore
{
    /// <summary>
    /// Hands out typed loggers to controllers that are built without dependency injection.
    /// </summary>
    public interface ILoggerService
    {
        ILogger<T> CreateLogger<T>();
    }
}
