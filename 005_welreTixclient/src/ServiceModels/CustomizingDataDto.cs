/*
 * Stores a customizing JSON string with mandant and reseller Guids, plus an optional customer and
 * device.
 */
using System;

namespace welreTix.client.ServiceModels
{
	public class CustomizingDataDto
	{
		public Guid Mandant_ID { get; set; }
		public Guid Reseller_ID { get; set; }
		public Guid? Customer_ID { get; set; }
		public Guid? Device_ID { get; set; }

		public string Customizing_Json { get; set; }
	}
}
