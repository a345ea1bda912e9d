/*
 * Summarises a saved device settings configuration by its id, owning ids, name, description and
 * creation time.
 */
using welreTix.netcore.Data;

using System;

namespace welreTix.netcore.Data
{
    public class DeviceSettingsConfigurationShortInfoDto
    {
        public Guid Id { get; set; }
        public Guid MandantId { get; set; }
        public Guid ResellerId { get; set; }
        public string ConfigurationName { get; set; }
        public string ConfigurationDescription { get; set; }
        public DateTimeOffset CreationDate { get; set; }
    }
}
