/*
 * Property bag for creating a ticket tied to a device: ownership Guids, optional dates, four
 * integer ratings, creator details, hardware references and an access window. The nullable
 * DateTimeOffset fields can stay null, while unassigned Guid and int fields default to Guid.Empty
 * and 0.
 */
using System;

namespace welreTix.client.ServiceModels
{
	public class CreateDeviceTicketDto
	{
		public string Name { get; set; }

		public string Description { get; set; }

		public Guid UserId { get; set; }

		public Guid GroupId { get; set; }

		public Guid ResellerId { get; set; }

		public Guid CustomerId { get; set; }

		public Guid CustomerGroupId { get; set; }

		public DateTimeOffset? PlannedStartdate { get; set; }

		public DateTimeOffset? Enddate { get; set; }

		public int Priority { get; set; }

		public int Severity { get; set; }

		public int Urgency { get; set; }

		public int Impact { get; set; }

		/// <summary>
		/// CreatorID and Creator are set separately from UserId, and nothing here keeps them
		/// matched.
		/// </summary>
		public Guid CreatorID { get; set; }

		public string Creator { get; set; }

		public bool Import { get; set; }

		public int EstimatedHours { get; set; }

		public Guid HardwareId { get; set; }

		public Guid ReferenceHardwareID { get; set; }

		public string DeviceUser { get; set; }

		/// <summary>
		/// AccessFrom and AccessTo can each be null on their own, and nothing here checks that
		/// AccessFrom comes before AccessTo.
		/// </summary>
		public DateTimeOffset? AccessFrom { get; set; }

		public DateTimeOffset? AccessTo { get; set; }

		public AccessType AccessState { get; set; }

		public TicketCategory TicketCategory { get; set; }

		public string UserReferenceMapping { get; set; }

		public string UserDefinedCreatorName { get; set; }

		public string WarningType { get; set; }
	}
}
