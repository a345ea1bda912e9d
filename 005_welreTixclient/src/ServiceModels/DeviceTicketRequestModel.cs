/*
 * Paging, sorting and state-filter options for listing a device's tickets. Sorting is nullable, so
 * it can be left unset.
 */
using System;
using System.Collections.Generic;

namespace welreTix.client.ServiceModels
{
	public class DeviceTicketRequestModel
	{
		public Guid DeviceId { get; set; }

		public Guid CustomerId { get; set; }

		public string CurrentUser { get; set; }

		/// <summary>
		/// This has no initializer, so it is null unless the caller assigns it.
		/// </summary>
		public IEnumerable<CurrentTaskState> FilteredStates { get; set; }

		public bool DescendingSort { get; set; } = false;

		public int Ticketcount { get; set; }

		public int Offset { get; set; } = 0;

		public DeviceTicketSort? Sorting { get; set; }
	}
}
