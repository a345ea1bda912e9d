/*
 * Holds per-device client UI switches: ClientUiSettings is a set of disable flags,
 * ClientUiSettingsDto pairs a device id with a settings string, and ClientUiSettingsDtos carries
 * both objects together.
 */
using Newtonsoft.Json;

namespace welreTix.netcore.Data.RemoteObjects
{
    public class ClientUiSettingsDtos
    {
        public ClientUiSettingsDto SettingDto { get; set; }
        public ClientUiSettings Settings { get; set; }
    }
    public class ClientUiSettingsDto
    {
        public Guid Device_ID { get; set; }
        public string Settings_Json { get; set; }
    }
    
    
    /// <summary>
    /// Every flag defaults to false, so a new instance disables nothing until a flag is set.
    /// </summary>
    public class ClientUiSettings
    {
        public bool DisableMainWindow { get; set; }
        public bool DisableCreateTickets { get; set; }
        public bool DisableEditTickets { get; set; }
        public bool DisableCreateComments { get; set; }
        public bool DisableRemoteSettings { get; set; }
        public bool DisableOpenServices { get; set; }
        public bool DisableOpenSettings { get; set; }
    }
}
