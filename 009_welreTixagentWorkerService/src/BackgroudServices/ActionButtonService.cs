/*
 * Ties the action-button helper to host shutdown: ExecuteAsync completes at once without starting
 * the helper, and StopAsync calls the helper's Stop before running the base shutdown.
 */
using welreTix.netcore.Interfaces;
using Microsoft.Extensions.Hosting;
using System.Threading.Tasks;

namespace welreTix.agent_WorkerService.BackgroudServices;

public class ActionButtonService : BackgroundService
{
    private readonly IActionButtonHelper _worker;

    public ActionButtonService(IActionButtonHelper worker)
    {
        _worker = worker;
    }

    /// <summary>
    /// Completes immediately, so the hosted service has no work loop of its own.
    /// </summary>
    protected override Task ExecuteAsync(CancellationToken stoppingToken)
    {
        return Task.CompletedTask;
    }

    public override Task StopAsync(CancellationToken cancellationToken)
    {
        // Aufruf der benutzerdefinierten Stopp-Methode
        _worker.Stop();
        // Erlaube dem BackgroundService, seinen Stoppvorgang zu beenden
        return base.StopAsync(cancellationToken);
    }
}
