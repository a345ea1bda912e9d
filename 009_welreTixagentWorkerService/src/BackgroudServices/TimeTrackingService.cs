/*
 * Hosted service that keeps an injected time-tracking helper and, when the host shuts down, calls
 * Stop on that helper before running the base stop logic.
 */
using welreTix.netcore.Interfaces;
using System.Threading.Tasks;
using System.Threading;
using Microsoft.Extensions.Hosting;

namespace welreTix.agent_WorkerService.BackgroudServices
{
    public class TimeTrackingService : BackgroundService
    {
        private readonly ITimeTrackingHelper _worker;
        public TimeTrackingService(ITimeTrackingHelper worker)
        {
            _worker = worker;
        }

        protected override Task ExecuteAsync(CancellationToken stoppingToken)
        {            
            return Task.CompletedTask;
        }

        public override Task StopAsync(CancellationToken cancellationToken)
        {
            // The helper is stopped first, before the base class cancels the stopping token and
            // waits for ExecuteAsync to finish.
            _worker.Stop();
            return base.StopAsync(cancellationToken);
        }
    }
}
