using welreTix.client.ServiceModels;

namespace welreTix.client.Models
{
    /// <summary>
    /// Whether tickets in one state are shown in the ticket list (Filters.xml).
    /// </summary>
    public class FilterCurrentTaskState
    {
        public CurrentTaskState TaskState { get; set; }

        public bool ShowState { get; set; }
    }
}
