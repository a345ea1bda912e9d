using welreTix.netcore.Interfaces;
using Microsoft.Extensions.Logging;
using System;
using System.Threading;

namespace welreTix.netcore.Helper
{
    /// <summary>
    /// Process-local flag that lets at most one ZIP download and extraction workflow run at a time.
    /// </summary>
    public sealed class DownloadExtractionState : IDownloadExtractionState
    {
        private const int NotRunning = 0;
        private const int Running = 1;

        private readonly ILogger<DownloadExtractionState> _logger;
        private int _isRunning;

        public bool IsRunning => Volatile.Read(ref _isRunning) == Running;

        public DownloadExtractionState(ILogger<DownloadExtractionState> logger)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public bool TryStart()
        {
            // Atomic test-and-set: only the caller that sees NotRunning wins, so two concurrent
            // TryStart calls never both return true.
            int previousValue = Interlocked.CompareExchange(ref _isRunning, Running, NotRunning);

            if (previousValue == NotRunning)
            {
                _logger.LogInformation(
                    "ZIP download and extraction workflow was marked as running.");

                return true;
            }

            _logger.LogWarning(
                "ZIP download and extraction workflow is already running.");

            return false;
        }

        /// <summary>
        /// Unconditionally resets the flag; calling it when nothing runs is harmless and only
        /// logged at debug level.
        /// </summary>
        public void Finish()
        {
            int previousValue = Interlocked.Exchange(ref _isRunning, NotRunning);

            if (previousValue == Running)
            {
                _logger.LogInformation(
                    "ZIP download and extraction workflow was marked as finished.");

                return;
            }

            _logger.LogDebug(
                "ZIP download and extraction workflow finish was called, but no workflow was running.");
        }
    }
}
