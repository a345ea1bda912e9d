/*
 * Runs the gateway helper as a hosted service and starts it with a token this class owns, not the
 * host's start token. Stopping cancels that token, then awaits the helper's own shutdown.
 */
using Microsoft.Extensions.Hosting;
using System;
using System.Threading;
using System.Threading.Tasks;
using welreTix.netcore.Interfaces;

namespace welreTix.agent_WorkerService.BackgroudServices
{
    public sealed class GatewayWorkerService : IHostedService, IDisposable
    {
        private readonly IGatewayHelper _worker;
        private readonly CancellationTokenSource _lifetimeCts = new();

        public GatewayWorkerService(IGatewayHelper worker)
        {
            _worker = worker ?? throw new ArgumentNullException(nameof(worker));
        }

        public Task StartAsync(CancellationToken cancellationToken)
        {
            // A start that is already cancelled throws before the lifetime token is handed over.
            cancellationToken.ThrowIfCancellationRequested();

            // Wir übernehmen die Kontrolle über unseren eigenen Lifetime-Token,
            // damit wir im StopAsync sauber abbrechen können.
            _worker.Start(_lifetimeCts.Token);
            return Task.CompletedTask; // 'start-and-forget'
        }

        public async Task StopAsync(CancellationToken cancellationToken)
        {
            // Cancelling first signals the work bound to the lifetime token, and the helper's
            // StopAsync then runs under the host's stop token.
            _lifetimeCts.Cancel();
            await _worker.StopAsync(cancellationToken).ConfigureAwait(false);
        }

        public void Dispose()
        {
            _lifetimeCts.Cancel();
            _lifetimeCts.Dispose();
        }
    }
}
