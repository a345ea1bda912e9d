using System;

namespace welreTix.client.Models
{
    /// <summary>
    /// The device's UI settings as the backend stores them: the settings JSON of one device.
    /// </summary>
    public class ClientUiSettingsDto
    {

        public string Settings_Json { get; set; }
    }

    /// <summary>
    /// The parts of the client UI an administrator can switch off.
    /// </summary>
    public class ClientUiSettings
    {
        public bool DisableMainWindow { get; set; }

        public bool DisableCreateTickets { get; set; }

        public bool DisableOpenSettings { get; set; }
    }
}
