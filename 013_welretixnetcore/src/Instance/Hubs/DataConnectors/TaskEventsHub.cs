using welreTix.netcore.Data;
using welreTix.netcore.Enum;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Http;
using System.Reflection.Emit;

namespace welreTix.netcore.Instance.Hubs.DataConnectors
{
    /// <summary>
    /// Pairs a task event with the device it belongs to so one queue can carry events for several
    /// devices.
    /// </summary>
    internal struct TaskQueueElement
    {
        public Guid DeviceID { get; set; }
        public TaskEventDto Event { get; set; }
    }

    internal class TaskEventQueue
    {
        public TaskEventQueue() { }

        private ConcurrentQueue<TaskQueueElement> dtos = new();

        internal void AddQueue(TaskEventDto task, Guid id)
        {
            dtos.Enqueue(new TaskQueueElement { Event = task, DeviceID = id });
        }


        internal void AddQueues(List<TaskEventDto> task, Guid id)
        {
           for (int i = 0; i < task.Count; i++)
                AddQueue(task[i],id);
        }

        /// <summary>
        /// Drains everything queued at the moment of the call; an empty queue yields an empty list,
        /// never null.
        /// </summary>
        internal List<TaskQueueElement> Dequeue()
        {
            List<TaskQueueElement> tasks = new List<TaskQueueElement>();
            while(dtos.TryDequeue(out var task))
            {
                // Casts the raw subtype to the enum only for the log text; an undefined value
                // prints as its number.
                GlobalData.logger.LogInformation("new message included "+ ((DeviceTaskEventSubType)task.Event.TaskEventSubType).ToString());
                tasks.Add(task);
            }
            return tasks;
        }

    }
}
