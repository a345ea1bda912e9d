/*
 * Lookup keys for a reseller's customer client groups, with optional customer group and device
 * Guids and a ForAllCustomerGroups flag.
 */
using System;

namespace welreTix.client.ServiceModels
{
	public class GetResellerCustomerClientGroupsDto
	{
		public Guid ResellerId { get; set; }

		public Guid CustomerId { get; set; }

		public Guid? CustomerGroupId { get; set; }

		public Guid? DeviceId { get; set; }

		public string MandantID { get; set; }

		public bool ForAllCustomerGroups { get; set; } 
	}
}
