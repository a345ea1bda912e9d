/*
 * Links feature settings to a parent record through ParentId. Both timers and the WLAN profile
 * JSON are optional and stay null when unset.
 */
using System;
using System.Text.Json.Serialization;

namespace welreTix.netcore.Data
{
    public class IntelvProFeatureConfigurationsDto
    {
        public Guid Id { get; set; }
        public Guid ParentId { get; set; }
        public TimeSpan? OnTimer { get; set; }
        public TimeSpan? OffTimer { get; set; }
        public string? WlanProfileJson { get; set; }
    }
}
