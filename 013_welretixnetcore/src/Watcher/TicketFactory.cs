/*
 * Queues device tickets and sends them to the service in the background, in batches of at most
 * 110. The constructor starts the send loop at once, and AddNewTicket only enqueues, so it may run
 * on any thread while the loop drains the queue. A failed batch is put back at the end of the
 * queue, and the wait between passes grows from 10 to 60 seconds; a success sets it back to 10.
 * Cancellation is checked only at the end of each pass, after any wait.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using welreTix.netcore;
using welreTix.netcore.Data;
using welreTix.netcore.WebAPI;
using System.Threading;
using System.Threading.Tasks;

namespace welreTix.netcore.Watcher
{
    class TicketFactory
	{
        CancellationToken source;
        ConcurrentQueue<CreateDeviceTicketDto> tickets;
		internal void AddNewTicket(CreateDeviceTicketDto ticket)
		{
            this.tickets.Enqueue(ticket);
        }
        internal TicketFactory(CancellationToken token)
        {
            this.tickets = new ConcurrentQueue<CreateDeviceTicketDto>();
            Task.Factory.StartNew(async () => await SendTickets(token), token);
        }
        /// <summary>
        /// Example: 250 queued tickets go out as 110 and then 110 with no pause between, then 30
        /// followed by the wait. The wait is skipped whenever a full batch of 110 was taken,
        /// whether or not it was sent.
        /// </summary>
        private async Task SendTickets(CancellationToken token)
        {
            var taskDelay = 10000;
            do
            {
                var ticketsToSend = new List<CreateDeviceTicketDto>();
                int count = 0;
                while (count < 110 && tickets.TryDequeue(out var ticket))
                {
                    ticketsToSend.Add(ticket);
                    count++;
                }
                if (ticketsToSend.Count > 0)
                {
                     
                    if (await  SendTicketsToService(ticketsToSend) == false)
                    {
                        taskDelay = 60000;
                        foreach (var ticket in ticketsToSend)
                        {
                            this.tickets.Enqueue(ticket);
                        }
                    }
                    else
                    {
                        taskDelay = 10000;
                    }
                   

                }
                if (count < 110)
                {
                    await Task.Delay(taskDelay);
                }
            }
            while (token.IsCancellationRequested == false);
        }

        /// <summary>
        /// A batch counts as sent only when the service returns a list the same length as the one
        /// sent; a null result or a list of another length counts as failure.
        /// </summary>
        private async Task<bool> SendTicketsToService(List<CreateDeviceTicketDto> ticket)
        {
            var result = await GlobalData.welretixRestClient.SendTickets(ticket, GlobalData.DeviceId);
            if (result != null)
            {
                if (result.Count == ticket.Count)
                {
                    return true;
                }
            }
            return false;
        }

    }
}
