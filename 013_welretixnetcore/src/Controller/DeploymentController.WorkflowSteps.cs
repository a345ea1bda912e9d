/*
 * Runs the workflow steps of a deployment mapping one at a time, in list order. After each step it
 * sends a progress notification, titled with the step's label, through the SignalR hub connection.
 */
using welreTix.netcore.Client.Data;
using welreTix.netcore.Data;
using Microsoft.AspNetCore.SignalR.Client;
using System;
using System.Collections.Concurrent;
using System.Data.Common;
using System.Management;
using System.Text.Json;
using System.Threading.Tasks;

namespace welreTix.netcore.Controller
{
    public partial class DeploymentController
    {
        /// <summary>
        /// Any exception from a step or from the hub call ends the loop. The exception is only
        /// written to the console, so the remaining steps are skipped and the caller sees no error.
        /// </summary>
        private async Task ExecuteWorkflowSteps(DeploymentMappingDto mapping)
        {
            try
            {
                WorkflowProcess WP = new();
                foreach (WorkflowStepsResponse wStep in mapping.klappsWorkflowStepsList)
                {
                    await Task.Delay(10);
                    //Führe WorkflowSchritt aus
                    var resp = await WP.PerformeStepAsync(mapping.DeploymentTicket, _token, wStep.klappsWorkflowSteps.KlappsWrkflStpNummer);
                    Console.WriteLine($"Schritt {wStep.KlappsWorkflowStepsID} ausgeführt.");

                    Notification ni = new()
                    {
                        Title = "Deployment",
                        Message = $"{wStep.KlappsWorkflowStepsBezeichnung}",
                        Timestamp = DateTime.Now
                    };
                    // Each notification is sent for _UID with a new GUID string as its id.
                    await _progressHubConnection.InvokeAsync("NotificationMessage", _UID, Guid.NewGuid().ToString(), ni);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Ein allgemeiner Fehler ist aufgetreten: {ex.Message}");
            }
        }
    }
}
